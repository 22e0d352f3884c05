/*
 * Animator state hooks for a collectible's collect animation. Entering the state plays a sound
 * chosen by the collectible's type, and leaving it calls the collectible's OnCollected.
 */
using UnityEngine;

public class CollectibleCollectStateBehaviour : StateMachineBehaviour {
    Collectible collectible = null;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateEnter(animator, stateInfo, layerIndex);

        // Looked up once from the animator's parents and then reused on later entries. OnStateExit
        // depends on this lookup having run first.
        if (collectible == null) {
            collectible = animator.GetComponentInParent<Collectible>();
        }

        // Any type not listed here plays no sound.
        switch (collectible.type) {
            case Collectible.Type.EXP:
                Game.instance.audioManager.PlayEffect(SoundEffect.CollectExp);
                break;
            case Collectible.Type.GOLD:
            case Collectible.Type.INVISIBLE_GOLD:
                Game.instance.audioManager.PlayEffect(SoundEffect.CollectGold);
                break;
        }
    }

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        base.OnStateExit(animator, stateInfo, layerIndex);

        collectible.OnCollected();
    }
}
