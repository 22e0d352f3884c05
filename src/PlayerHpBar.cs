/*
 * Keeps the player's health and defence bars and their shared icon in step with the combat data.
 * Start subscribes to the defence and health values and their maximums; whenever any of them
 * changes, it redraws the matching bar from both current values, not from the emitted one. The
 * icon shows the defence sprite while defence is above zero and the health sprite otherwise. Bar
 * widths are fractions of the background bar's width.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PlayerHpBar : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Image backgroundBar;
    [SerializeField] private Image hpMidgroundBar;
    [SerializeField] private Image hpForegroundBar;
    [SerializeField] private Image defMidgroundBar;
    [SerializeField] private Image defForegroundBar;

    private void Start()
    {
        CombatData combat = Game.instance.gameData.player.combat;
        combat.currentDefence.Subscribe(def =>
        {
            if (def > 0)
                icon.sprite = SpriteLoader.Get("Sprites/ui_undithered", "UI_statDef");
            else
                icon.sprite = SpriteLoader.Get("Sprites/ui_undithered", "UI_iconHealth");
        });

        // Merging current and max redraws the bar when either one changes.
        Observable.Merge(new System.IObservable<int>[]{ combat.currentDefence, combat.defence })
        .Subscribe(def =>
        {
            UpdateDefBar(combat.currentDefence.Value, combat.defence.Value);
        });

        Observable.Merge(new System.IObservable<int>[] { combat.currentHealth, combat.hp })
        .Subscribe(hp =>
        {
            UpdateHpBar(combat.currentHealth.Value, combat.hp.Value);
        });
    }

    /// <summary>
    /// Updates the magenta defence bar.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="max"></param>
    /// <param name="animated"></param>
    public void UpdateDefBar(int value, int max, bool animated = true)
    {
        // A max of 0 gives an empty bar instead of dividing by zero; elsewhere the fraction is
        // clamped to 0..1.
        var t = max == 0 ? 0 : Mathf.Clamp01((float)value / max) ;
        var rect = backgroundBar.rectTransform.rect;
        var size = new Vector2(t * rect.width, rect.height);
        if (animated)
        {
            defForegroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false);
            // The midground trails the foreground by 0.4 s.
            defMidgroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false).SetDelay(0.4f);
        }
        else
        {
            // Only the foreground snaps; the midground keeps its last size.
            defForegroundBar.rectTransform.sizeDelta = size;
        }
    }

    public void UpdateHpBar(int value, int max, bool animated = true)
    {
        // 45 of 90 health on a 200-wide background gives a 100-wide fill.
        var t = Mathf.Clamp01((float)value / max);
        var rect = backgroundBar.rectTransform.rect;
        var size = new Vector2(t * rect.width, rect.height);
        if (animated)
        {
            hpForegroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false);
            hpMidgroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false).SetDelay(0.4f);

        }
        else
        {
            hpForegroundBar.rectTransform.sizeDelta = size;
        }
    }
}
