/*
 * Plays a one-shot level-up effect at the player's world-map position when a LEVELED_UP event
 * arrives. It hides the effect again when the animation ends or when a RESET system event arrives.
 */
using UniRx;
using UnityEngine;

[RequireComponent(typeof(PlayOnceAnimation))]
public class LevelUpVFX : MonoBehaviour
{
    [SerializeField] private GameObject levelUpVfx;
    private PlayOnceAnimation animation;
    private SpriteRenderer[] renderers;

    void Awake()
    {
        this.animation = GetComponent<PlayOnceAnimation>();
        this.levelUpVfx.SetActive(false);
        // The effect is already inactive at this point, so includeInactive true is needed to
        // collect its renderers.
        this.renderers = this.levelUpVfx.GetComponentsInChildren<SpriteRenderer>(true);
    }

    private void Start()
    {
        GameStream stream = Game.gameStream;
        // ThrottleFrame(1) folds several level-ups within one frame into a single playback; AddTo
        // ties every subscription to this object's lifetime.
        stream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.LEVELED_UP).ThrottleFrame( 1).Subscribe(e => 
        {
                levelUpVfx.SetActive(true);
                animation.PlayAnimation( () => 
                {
                    levelUpVfx.SetActive(false);
                });                
        }).AddTo(this);

        Game.instance.gameData.player.worldmap.position.Subscribe(v => 
        {
            transform.position = v;
            Formula.SortRenderers(renderers, v, 0);
        }).AddTo(this);

        Game.gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e => 
        {
            Reset();
        }).AddTo(this);

    }


    private void Reset()
    {
        animation.Reset();
        levelUpVfx.SetActive(false);
    }
}
