/*
 * Pairs static skill data with a level. The constructor initialises each of the data's effects
 * with this skill, and Apply passes source and targets to the effect manager.
 */
using System.Collections.Generic;

public class Skill {
    public int rage;
    public int level;
    public StaticSkillData_v2 data;

    public Skill(StaticSkillData_v2 data, int level) {
        this.data = data;
        this.level = level;

        for (var i = 0; i < data.effects.Count; i++) {
            data.effects[i].Init(this);
        }
    }

    /// <summary>
    /// A level of zero or less counts as not learned.
    /// </summary>
    public bool isLearned => level > 0;

    public void Apply(ICombatEntity source, List<ICombatEntity> targets) {
        Game.instance.effectManager.ApplyEffects(this, source, targets);
    }
}
