/*
 * Base animator state hook for enemy states. Each time a state is entered, it looks up the combat
 * animation handler among the animator's parents so subclasses can use it.
 */
using UnityEngine;

public class EnemyStateBehaviour : StateMachineBehaviour {
    protected ICombatAnimationHandler handler;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        handler = animator.GetComponentInParent<ICombatAnimationHandler>();
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
    }
}
