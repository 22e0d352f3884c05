using UnityEngine;

// On a state of the enemy's animator: reports its clip's start, progress (and hit) and end to the handler.
public class EnemyAnimationStateBehaviour : EnemyStateBehaviour {
    public CombatAnimation clip;
    [Range(0f, 1f)] public float hitTime = 0.5f;

    private bool hit, ended;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateEnter(animator, stateInfo, layerIndex);
        hit = ended = false;
        CombatAnimationCalls.Start(handler, clip);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        CombatAnimationCalls.Update(handler, clip, stateInfo.normalizedTime, hitTime, ref hit);
        if (stateInfo.normalizedTime >= 1f) End();
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        End();
    }

    private void End() {
        if (ended) return;
        ended = true;
        CombatAnimationCalls.End(handler, clip);
    }
}
