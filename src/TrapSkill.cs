/*
 * Runs a placed trap that reapplies its skill on a fixed interval until deactivated. Activate
 * stores the caster and skill and starts a loop. Each pass switches on all child EffectShapeParts
 * for one fixed update, gathers their hits into a set and hands a copy to the effect manager.
 * Deactivate stops the loop at its next check; it is called on player death and when the animator
 * leaves the state holding TrapSkillActiveStateBehaviour. StartTrap sets each chosen sprite's
 * sorting order from its height.
 */
using System.Collections;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

public class TrapSkill : MonoBehaviour {
    [SerializeField]
    private SpriteRenderer[] sortParts;
    /// <summary>
    /// Kept in the same order as sortParts, so StartTrap can read each part's position.
    /// </summary>
    private Transform[] sortPartsTransforms;
    private HashSet<ICombatEntity> targets = new HashSet<ICombatEntity>();

    private EffectShapePart[] effectShapeParts;

    private Animator animator;

    private Skill skill;
    private ICombatEntity source;

    private bool isActivated;

    private void Awake() {
        animator = GetComponent<Animator>();
        // Passing true includes inactive children, so shape parts and bodies on disabled objects
        // are still found.
        effectShapeParts = GetComponentsInChildren<EffectShapePart>(true);
        var rigidBodies = GetComponentsInChildren<Rigidbody2D>(true);
        foreach (var body in rigidBodies) {
            // Bodies never sleep, so resting trap colliders keep reporting trigger contacts.
            body.sleepMode = RigidbodySleepMode2D.NeverSleep;
        }

        Game.instance.gameData.system.IsAnimationPaused.Subscribe(v => {
            animator.speed = v ? 0 : 1;
        }).AddTo(this);

        sortPartsTransforms = new Transform[sortParts.Length];
        for (var i = 0; i < sortParts.Length; i++) {
            sortPartsTransforms[i] = sortParts[i].transform;
        }
    }

    private void Start() {
        Game.gameStream.EventsOfType<PlayerEvent>().Where(e => {
            return e.type == PlayerEvent.EventType.DIE;
        }).Subscribe(e => {
            Deactivate();
        }).AddTo(this);
    }

    public void StartTrap() {
        for (var i = 0; i < sortParts.Length; i++) {
            // Parts at different world heights layer by their y position.
            sortParts[i].sortingOrder = Formula.GetSortingOrder(sortPartsTransforms[i].position.y);
        }
    }

    public void Activate(ICombatEntity source, Skill skill) {
        this.source = source;
        this.skill = skill;
        isActivated = true;
        StartCoroutine(ActivateTrap());
    }

    public void Deactivate() {
        isActivated = false;
    }

    public void OnTrapActivated() {
        Game.gameStream.Publish(new CombatAnimationEvent { type = CombatAnimationEvent.EventType.TRAP_SKILL_ACTIVATED, sender = gameObject });
    }

    private IEnumerator ActivateTrap() {
        // The flag is checked only after each wait. For example, with trapInterval 2, passes start
        // at 0 and 2 seconds, and a Deactivate at 3 seconds stops the pass that would start at 4.
        while (isActivated) {
            StartCoroutine(Apply(source, skill));
            yield return new WaitForSeconds(skill.data.trapInterval);
        }
    }

    private IEnumerator Apply(ICombatEntity source, Skill skill) {
        targets.Clear();

        yield return StartCoroutine(AcquireTargets(source is Player));

        // A new list is passed because the shared set is cleared on the next pass.
        Game.instance.effectManager.ApplyEffects(skill, source, new List<ICombatEntity>(targets));
    }

    private IEnumerator AcquireTargets(bool sourceIsPlayer) {
        for (var i = 0; i < effectShapeParts.Length; i++) {
            effectShapeParts[i].StartSearchForTargets(sourceIsPlayer);
        }

        yield return new WaitForFixedUpdate();

        for (var i = 0; i < effectShapeParts.Length; i++) {
            var effectShapePart = effectShapeParts[i];
            for (var j = 0; j < effectShapePart.targets.Count; j++) {
                targets.Add(effectShapePart.targets[j]);
            }

            effectShapePart.StopSearchForTargets();
        }
    }
}

/// <summary>
/// Finds the TrapSkill on the animated object when the state is entered, and deactivates it when
/// the state is left.
/// </summary>
public class TrapSkillActiveStateBehaviour : StateMachineBehaviour {
    private TrapSkill trap;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Looked up on every entry. OnStateExit depends on this having run first.
        trap = animator.gameObject.GetComponent<TrapSkill>();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        trap.Deactivate();
    }
}

public class TrapSkillInactiveStateBehaviour : StateMachineBehaviour {
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }
}
