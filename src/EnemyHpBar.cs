/*
 * Sizes, places and fills a health bar over an enemy, using DOTween for the fill and icon
 * animations. UpdatePosition moves the bar to a world point mapped onto the canvas, and UpdateSize
 * sets the bar's width from a size factor. UpdateBar scales the foreground and midground images to
 * a filled fraction of that width, so UpdateSize should run before the first UpdateBar. ShowIcon
 * toggles the icon and restarts a looping pulse on it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class EnemyHpBar : MonoBehaviour
{
    [SerializeField] protected Image backgroundBar;
    [SerializeField] protected Image foregroundBar;
    [SerializeField] protected Image midgroundBar;

    [SerializeField] protected Image icon;

    /// <summary>
    /// Width in UI units per unit of size, shared by all bars; size 2 gives a bar 88 wide and 16
    /// high.
    /// </summary>
    public static float widthToSizeRatio = 44.0f;

    private RectTransform rectTransform;
    private Canvas canvas;

    private RectTransform iconRectTransform;
    private Vector3 cachedIconScale;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponent<Canvas>();

        iconRectTransform = icon.rectTransform;
        // The scale at wake is kept so ShowIcon can reset to it before every new pulse.
        cachedIconScale = iconRectTransform.localScale;
    }


    public void UpdatePosition(Vector3 position)
    {
        // Test code for positioning bar over enemies
        var pos = Game.instance.guiSystem.WorldToCanvasPoint(position);

        // The point is shifted down a little after mapping to the canvas.
        pos.y -= 0.2f;
        rectTransform.position = pos;
    }

    public void UpdateSize(float size)
    {
        rectTransform.sizeDelta = new Vector2(widthToSizeRatio * size, 16);
        // The background always matches the full bar size.
        backgroundBar.rectTransform.sizeDelta = rectTransform.sizeDelta;
    }

    public void UpdateBar(int value, int max, bool animated = true)
    {
        // The fill fraction is clamped to 0..1, so overheal or negative values cannot overflow the
        // bar; value 30 of max 60 on an 88-wide bar gives a width of 44.
        var t = Mathf.Clamp01((float)value / max);
        var size = new Vector2(t * rectTransform.rect.width, rectTransform.rect.height);
        if (animated)
        {
            foregroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false);
            // The midground moves to the same target but starts 0.4 s later, so it trails the
            // foreground.
            midgroundBar.rectTransform.DOSizeDelta(size, duration: 0.2f, snapping: false).SetDelay(0.4f);
        }
        else
        {
            foregroundBar.rectTransform.sizeDelta = size;
            midgroundBar.rectTransform.sizeDelta = size;
        }
    }

    public void ShowIcon(bool show)
    {
        icon.gameObject.SetActive(show);
        
        // The old scale tween is killed and the scale is restored before the new one starts,
        // because the blendable scale adds to the current scale and repeated calls would otherwise
        // stack growth.
        iconRectTransform.localScale = cachedIconScale;
        iconRectTransform.DOKill();
        var tween = iconRectTransform.DOBlendableScaleBy(new Vector3(0.2f, 0.2f, 0), 0.25f);
        // Loops forever, growing by 0.2 and shrinking back; it keeps running even when show is
        // false.
        tween.SetLoops(-1, LoopType.Yoyo);
    }
}
