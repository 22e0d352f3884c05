/*
 * Deactivates the animated object whenever the animator state it is attached to exits.
 */
using UnityEngine;

public class InventoryWindowStateBehaviour : StateMachineBehaviour
{
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        animator.gameObject.SetActive(false);
    }
}
