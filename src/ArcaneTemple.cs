/*
 * Sets up and runs the arcane temple scene. Awake indexes every altar trigger by skill id and
 * shows learned skills with a pulsing orb. Start then reacts to temple entry by moving the mage to
 * that skill's altar, and to any skill being obtained or upgraded by refreshing all altars. Update
 * regenerates mana at a fixed interval, capped at max mana and halted while animation is paused,
 * and spins the constellation; OnDestroy stops the orb tweens.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using DG.Tweening;

public class ArcaneTemple : MonoBehaviour
{
    [SerializeField]
    private WNPC mage;
    [SerializeField]
    private GameObject triggerContainer;

    private int regen;
    private float interval;
    private float elapsed;
    private IntReactiveProperty currentMana;
    private Dictionary<string, ArcaneAltarTrigger> triggers = new Dictionary<string, ArcaneAltarTrigger>();
    private Vector3 constellationRotation = new Vector3(0, 0, 0);
    [SerializeField]
    private float rotationSpeed = 2;
    [SerializeField]
    private Transform constellationTransform;

    /// <summary>
    /// Kept so OnDestroy can reach every trigger; the true passed below includes inactive children,
    /// so triggers for unlearned skills are found too.
    /// </summary>
    private ArcaneAltarTrigger[] objs;

    private void Awake()
    {
        elapsed = 0;
        regen = Game.instance.staticGameData.values.config.arcaneTempleRegenAmount;
        interval = Game.instance.staticGameData.values.config.arcaneTempleRegenInterval;
        currentMana = Game.instance.gameData.player.combat.currentMana;

        objs = triggerContainer.GetComponentsInChildren<ArcaneAltarTrigger>(true);
        
        for (int i = 0; i < objs.Length; i++)
        {
            var trigger = objs[i];
            // Dictionary.Add throws if two triggers share a skill id, so each id must appear once
            // under the container.
            triggers.Add(trigger.skillId, trigger);     
            
            Skill skill = Game.instance.skillManager.GetSkill(trigger.skillId);

            // A trigger whose skill id is unknown keeps its authored active state and look.
            if (skill != null)
            {
                trigger.gameObject.SetActive(skill.isLearned);
                trigger.altar.orb.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.skillId);
                trigger.altar.orb.enabled = skill.isLearned; 

                if (skill.isLearned)
                {
                    trigger.altar.orb.DOKill();
                    trigger.altar.orb.color = new Color32(0, 0, 0, 255);
                    // Pulses from black to a warm tone and back every 1.5 s forever; DOKill first
                    // keeps repeated setup from stacking tweens.
                    trigger.altar.orb.DOColor(new Color32(129, 104, 77, 255), 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InQuint);
                }
                else
                {
                    trigger.gameObject.SetActive(false);
                    trigger.altar.orb.color = new Color32(0, 0, 0, 125);
                }
            }
        }
    }

    void Start()
    {
        // When the temple is entered, we move the mage to the altar of that skill.
        Game.gameStream.EventsOfType<TempleEvent>()
            .Where(e => e.type == TempleEvent.EventType.Entered)
            .Subscribe(e =>
        {
            ArcaneAltarTrigger trigger;

            // Entry for a skill with no altar is ignored.
            if (triggers.TryGetValue(e.skillId, out trigger))
            {
                trigger.gameObject.SetActive(true);
                mage.SetPosition(trigger.altar.mageTransform.position);
                // Copying scale as well as position means a negative x scale on the marker flips
                // the mage.
                mage.transform.localScale = trigger.altar.mageTransform.localScale;

                Skill skill = Game.instance.skillManager.GetSkill(e.skillId);

                // An unlearned skill still gets its altar shown while the player is there, with a
                // dim half-transparent icon and no pulse.
                if (!skill.isLearned)
                {
                    trigger.gameObject.SetActive(true);
                    trigger.altar.orb.sprite = Game.instance.skillManager.GetSkillIcon(skill.data.skillId);
                    trigger.altar.orb.enabled = true;
                    trigger.altar.orb.color = new Color32(0, 0, 0, 125);
                }
            }
        }).AddTo(this);

        Game.gameStream.EventsOfType<SkillEvent>()
            .Where(e => e.type == SkillEvent.EventType.OBTAINED || e.type == SkillEvent.EventType.UPGRADED)
            .Subscribe(e =>
            {
                UpdateAltars(e.skill);
            }).AddTo(this);
    }

    void Update()
    {
        // We want to regen mana every interval.
        if (Game.instance.gameData.system.IsAnimationPaused.Value) return;

        float dt = Time.deltaTime;
        elapsed += dt;

        // Carries the remainder over: with interval 2 and elapsed 2.3, mana rises by regen once
        // and elapsed becomes 0.3. At most one regen happens per frame even if a frame spans
        // several intervals.
        if (elapsed > interval)
        {
            elapsed -= interval;

            currentMana.Value = Mathf.Min(currentMana.Value + regen, Game.instance.gameData.player.combat.maxMana.Value);
        }

        constellationRotation.x = 0;
        constellationRotation.y = 0;
        // The modulo keeps z below 360 in size however long the scene runs.
        constellationRotation.z = (constellationRotation.z + rotationSpeed * dt) % 360;
        constellationTransform.localEulerAngles = constellationRotation; 
    }

    private void UpdateAltars(Skill changed)
    {
        foreach (var kvp in triggers)
        {
            Skill skill = Game.instance.skillManager.GetSkill(kvp.Key);
            ArcaneAltarTrigger trigger = kvp.Value;

            // Only the changed skill's altar has its visibility switched; the others keep theirs.
            if (changed == skill)
            {
                trigger.gameObject.SetActive(skill.isLearned);
                trigger.altar.orb.enabled = skill.isLearned;
            }

            // Every orb's tween is killed; learned ones restart the pulse from black below,
            // unlearned ones stay at whatever colour they had reached.
            trigger.altar.orb.DOKill();

            if (skill.isLearned)
            {
                trigger.altar.orb.color = new Color32(0, 0, 0, 255);
                trigger.altar.orb.DOColor(new Color32(129, 104, 77, 255), 1.5f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InQuint);
            }
        }
    }

    /// <summary>
    /// Kills the orb tweens so their infinite loops stop targeting renderers that are being
    /// destroyed.
    /// </summary>
    private void OnDestroy()
    {
        for (int i = 0; i < objs.Length; i++)
        {
            var trigger = objs[i];
            trigger.altar.orb.DOKill();
        }
    }
}
