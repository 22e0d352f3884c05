/*
 * Bridges Animator state callbacks to combat code. Each animator state carries a
 * CombatAnimationState naming its clip. On entry it calls the clip's start callback. Each frame it
 * forwards the state's normalized time as progress and fires the attack hit once. At progress 1,
 * or on state exit, it calls the clip's end callback at most once per entry. The player and enemy
 * behaviours differ only in the base class that supplies handler.
 */
using UnityEngine;

// The animation clips whose start, progress and end a state of the player's or an enemy's animator reports.
public enum CombatAnimation { Attack, Hit, Death, Wake, Dash, TakeOff, Land }

// What a state of the player's or an enemy's animator reports to the handler: its clip's start, progress (and hit) and end.
[System.Serializable]
public class CombatAnimationState
{
    public CombatAnimation clip;
    /// <summary>
    /// The fraction of the clip, from 0 to 1, at which the attack's hit fires.
    /// </summary>
    [Range(0f, 1f)] public float hitTime = 0.5f;

    /// <summary>
    /// Both are reset on every Enter: hit keeps the hit to one per entry, and ended keeps the end
    /// callback to one.
    /// </summary>
    private bool hit, ended;

    public void Enter(ICombatAnimationHandler handler)
    {
        hit = ended = false;
        switch (clip)
        {
            case CombatAnimation.Attack: handler.OnAttackAnimationStart(); break;
            case CombatAnimation.Hit: handler.OnHitAnimationStart(); break;
            case CombatAnimation.Death: handler.OnDeathAnimationStart(); break;
            case CombatAnimation.Wake: handler.OnWakeAnimationStart(); break;
            case CombatAnimation.Dash: handler.OnDashAnimationStart(); break;
            case CombatAnimation.TakeOff: handler.OnTakeOffAnimationEnter(); break;
            case CombatAnimation.Land: handler.OnLandAnimationEnter(); break;
        }
    }

    // The state's normalized time is the clip's progress; the attack hits once it passes hitTime.
    public void Update(ICombatAnimationHandler handler, float progress)
    {
        // Only Land and Attack get progress each frame; the other clips only start and end.
        if (clip == CombatAnimation.Land) handler.OnLandAnimationUpdate(progress);
        if (clip == CombatAnimation.Attack)
        {
            handler.OnAttackAnimationUpdate(progress);
            // With hitTime 0.5 and frames at 0.3 and 0.55, the hit fires at 0.55 and never again.
            // This check comes before the end check, so hitTime 1 still hits before the attack
            // ends.
            if (!hit && progress >= hitTime)
            {
                hit = true;
                handler.OnAttackAnimationHit();
            }
        }
        // normalizedTime passes 1 when the clip finishes or loops, so the end can come before the
        // state exits. The later OnStateExit then finds ended set and does nothing.
        if (progress >= 1f) Exit(handler);
    }

    public void Exit(ICombatAnimationHandler handler)
    {
        if (ended) return;
        ended = true;
        switch (clip)
        {
            case CombatAnimation.Attack: handler.OnAttackAnimationEnd(); break;
            case CombatAnimation.Hit: handler.OnHitAnimationEnd(); break;
            case CombatAnimation.Death: handler.OnDeathAnimationEnd(); break;
            case CombatAnimation.Wake: handler.OnWakeAnimationEnd(); break;
            case CombatAnimation.Dash: handler.OnDashAnimationEnd(); break;
            case CombatAnimation.TakeOff: handler.OnTakeOffAnimationExit(); break;
            case CombatAnimation.Land: handler.OnLandAnimationExit(); break;
        }
    }
}

// The subclasses of the game's state behaviours that call the handler they find.
public class PlayerAnimationStateBehaviour : PlayerStateBehaviour
{
    public CombatAnimationState state = new CombatAnimationState();

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        state.Enter(handler);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { state.Update(handler, stateInfo.normalizedTime); }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { state.Exit(handler); }
}

public class EnemyAnimationStateBehaviour : EnemyStateBehaviour
{
    public CombatAnimationState state = new CombatAnimationState();

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        state.Enter(handler);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { state.Update(handler, stateInfo.normalizedTime); }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { state.Exit(handler); }
}
