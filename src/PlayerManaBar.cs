/*
 * Keeps the player's mana bar sized to current mana over max mana, redrawing when either value
 * changes. Width is a fraction of the background bar's width, and the midground trails the
 * foreground.
 */
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class PlayerManaBar : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Image backgroundBar;
    [SerializeField] private Image midgroundBar;
    [SerializeField] private Image foregroundBar;


    private void Start()
    {
        CombatData combat = Game.instance.gameData.player.combat;

        // Either stream firing reads both current Values, so the emitted value itself is not used.
        Observable.Merge(new[]{ combat.currentMana, combat.maxMana })
        .Subscribe(mana =>
            {
                UpdateManaBar(combat.currentMana.Value, Game.instance.gameData.player.combat.maxMana.Value);
            });
    }
    public void UpdateManaBar(int value, int max, bool animated = true)
    {
        // 20 of 80 mana on a 200-wide background gives a 50-wide fill.
        var t = Mathf.Clamp01((float)value / max);
        var rect = backgroundBar.rectTransform.rect;
        var size = new Vector2(t * rect.width, rect.height);
        if (animated)
        {
            foregroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false);
            midgroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false).SetDelay(0.4f);

        }
        else
        {
            // Only the foreground snaps when not animated; the midground keeps its last size.
            foregroundBar.rectTransform.sizeDelta = size;
        }
    }
}
