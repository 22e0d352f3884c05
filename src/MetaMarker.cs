/*
 * Base for map markers whose child sprite fades in or out. Showing requires both the
 * ShowMetaMarkers setting and the Meta bit in the player's unlocks. Awake finds the SpriteRenderer
 * and hides it. Start subscribes to both of those values and to minimap open and close actions.
 * All of these handlers are gated on isEnabled, which Start sets true last.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;
using Gameflow;

public class MetaMarker : MonoBehaviour
{
    protected bool isEnabled;
    public SpriteRenderer sprite { get; protected set; }

    protected virtual void Awake()
    {
        sprite = GetComponentInChildren<SpriteRenderer>();
        sprite.gameObject.SetActive(false);
    }

    protected virtual void Start()
    {
        // Until isEnabled turns true at the end of Start (or earlier through SetEnabled), these
        // handlers ignore values. The alpha line below sets the starting state instead.
        Game.instance.gameData.player.meta.unlocks
            .Where(v => isEnabled)
            .Subscribe(v => SetActive(Game.instance.gameData.system.ShowMetaMarkers.Value && (v & Unlockables.Meta) != 0))
            .AddTo(this);

        Game.instance.gameData.system.ShowMetaMarkers
            .Where(v => isEnabled)
            .Subscribe(v => SetActive(v && (Game.instance.gameData.player.meta.unlocks.Value & Unlockables.Meta) != 0))
            .AddTo(this);

        var show = Game.instance.gameData.system.ShowMetaMarkers.Value && Game.instance.IsUnlocked(Unlockables.Meta);
        sprite.SetAlpha(show ? 1 : 0);

        // Shared by the open and close handlers, so closing the minimap restores the position the
        // sprite had before the last open.
        Vector3 cachedSpriteLocalPos = new Vector3();

        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(e => isEnabled)
            .Where(e => e.type == PlayerAction.ActionType.OPEN_MINIMAP)
            .Subscribe(e => 
            {
                cachedSpriteLocalPos = sprite.transform.localPosition;
                sprite.transform.DOKill();
                sprite.transform.DOLocalMove(new Vector3(0, 0.3f, 0), 0.5f).SetEase(Ease.InOutCubic);

                this.transform.DOKill();
                this.transform.DOScale(3.0f, 0.5f).SetEase(Ease.InOutCubic);
            })
            .AddTo(this);

        Game.gameStream.EventsOfType<PlayerAction>()
            .Where(e => isEnabled)
            .Where(e => e.type == PlayerAction.ActionType.CLOSE_MINIMAP)
            .Subscribe(e =>
            {
                sprite.transform.DOKill();
                sprite.transform.DOLocalMove(cachedSpriteLocalPos, 0.5f).SetEase(Ease.InOutCubic);

                this.transform.DOKill();
                this.transform.DOScale(1.0f, 0.5f).SetEase(Ease.InOutCubic);
            })
            .AddTo(this);

        isEnabled = true;
    }

    public void SetActive(bool active)
    {
        // Any request is ANDed with the global setting and the unlock, so a caller can never show
        // a marker those conditions hide.
        active = active && (Game.instance.gameData.system.ShowMetaMarkers.Value && Game.instance.IsUnlocked(Unlockables.Meta));
        if (active)
        {
            // DOKill stops a running fade so the newest request wins. Showing activates the object
            // when the fade starts; hiding deactivates it only after the fade finishes.
            sprite.DOKill();
            sprite.DOFade(1.0f, 0.5f).OnStart(() => { sprite.gameObject.SetActive(true); });
        }
        else
        {
            sprite.DOKill();
            sprite.DOFade(0f, 0.5f).OnComplete(() => { sprite.gameObject.SetActive(false); });
        }
    }

    public void SetEnabled(bool enable)
    {
        isEnabled = enable;
    }
}
