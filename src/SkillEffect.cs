/*
 * Turns one skill cast into a RESOLVE_SKILL combat event. A Self skill resolves at once with the
 * caster as the only target. An Enemy skill switches on every child EffectShapePart for one fixed
 * update, merges their hits and switches them off. Other target types publish nothing. The
 * animator speed follows the shared animation pause flag while this object exists.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class SkillEffect : MonoBehaviour {
    private EffectShapePart[] effectShapeParts;

    /// <summary>
    /// The set removes duplicates when several shape parts hit the same entity. The same list
    /// instance is cleared and refilled on each cast and sent in every event.
    /// </summary>
    private HashSet<ICombatEntity> targets = new HashSet<ICombatEntity>();
    private List<ICombatEntity> targetsList = new List<ICombatEntity>();

    private Animator animator;

    private void Awake() {
        effectShapeParts = GetComponentsInChildren<EffectShapePart>();

        animator = GetComponent<Animator>();
        Game.instance.gameData.system.IsAnimationPaused.Subscribe(v => {
            animator.speed = v ? 0 : 1;
        }).AddTo(this);
    }

    public void Activate(ICombatEntity source, Skill skill) {
        StartCoroutine(Apply(source, skill));
    }

    public void OnSkillCastHit() {
        Game.gameStream.Publish(new CombatAnimationEvent { type = CombatAnimationEvent.EventType.SKILL_CAST_HIT, sender = gameObject });
    }

    private IEnumerator Apply(ICombatEntity source, Skill skill) {
        targets.Clear();
        targetsList.Clear();

        var stream = Game.gameStream;

        switch (skill.data.targetType) {
            case SkillTargetType.Self:
                targetsList.Add(source);

                stream.Publish(new CombatEvent {
                    type = CombatEvent.EventType.RESOLVE_SKILL,
                    skill = skill,
                    source = source,
                    targets = targetsList
                });

                yield return null;
                yield break;
            case SkillTargetType.Enemy:
                break;
            default:
                yield break;
        }

        // Player casters look for enemy hit boxes and all others look for player hit boxes; the
        // shape parts make this choice.
        yield return StartCoroutine(AcquireTargets(source is Player));

        targetsList.AddRange(targets);

        Game.gameStream.Publish(new CombatEvent {
            type = CombatEvent.EventType.RESOLVE_SKILL,
            skill = skill,
            source = source,
            targets = targetsList
        });
    }

    private IEnumerator AcquireTargets(bool sourceIsPlayer) {
        foreach (var effectShapePart in effectShapeParts) {
            effectShapePart.StartSearchForTargets(sourceIsPlayer);
        }

        // One fixed step lets the newly simulated bodies report OnTriggerEnter2D before the lists
        // are read.
        yield return new WaitForFixedUpdate();

        foreach (var effectShapePart in effectShapeParts) {
            foreach (var target in effectShapePart.targets) {
                targets.Add(target);
            }

            effectShapePart.StopSearchForTargets();
        }
    }
}
