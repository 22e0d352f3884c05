/*
 * Drives an icon Image and a TextMeshPro label as a pair, with plain setters and DOTween fade,
 * scale and typing animations. Setting a null sprite hides the icon instead of assigning it. Each
 * animated setter first puts its target into a start state, such as alpha 0, and then tweens it.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class IconText : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private TextMeshProUGUI text;

    public void Set(Sprite sprite, string text)
    {
        // A duration of 0 makes the fade-in finish at once.
        SetIcon(sprite, 0);
        SetText(text);
    }

    /// <summary>
    /// Swaps the sprite without touching its alpha, unlike the timed overload.
    /// </summary>
    public void SetIcon(Sprite sprite)
    {
        if (sprite == null)
            icon.enabled = false;
        else
        {
            icon.enabled = true;
            icon.sprite = sprite;
        }
    }

    public void SetIcon(Sprite sprite, float duration)
    {
        if (sprite == null)
            icon.enabled = false;
        else
        {
            icon.enabled = true;
            icon.sprite = sprite;
            // Alpha is forced to 0 so the fade always starts from invisible, even if a sprite was
            // already shown.
            icon.SetAlpha(0);
            icon.DOFade(1, duration);
        }
    }

    public void SetText(string text)
    {
        this.text.text = text;
    }

    public void SetTextColor(Color color)
    {
        text.color = color;
    }

    /// <summary>
    /// Sets the text being displayed in this.text.
    /// </summary>
    /// <typeparam name="T">The type of the value being displayed.</typeparam>
    /// <param name="value">The value to be displayed.</param>
    public void SetText<T>(T value)
    {
        // Any value is shown through its ToString.
        text.text = value.ToString();
    }

    public void SetText(string text, float duration)
    {
        this.text.text = text;
        // The text is visible only through the fade from 0 to 1.
        this.text.alpha = 0;
        this.text.DOFade(1, duration);
    }

    public void SetTextAnimated<T>(T value, float duration, Color fromColor, Color toColor)
    {
        text.color = fromColor;

        // With duration 0.2: a 0.4 s wait, then 0.2 s of growing to 1.5x while the colour blends
        // and the new text is typed in, then 0.1 s back to 1x, for 0.7 s in total.
        var sequence = DG.Tweening.DOTween.Sequence();
        //Add pause at start
        sequence.AppendInterval(duration * 2);
        //Pop in
        sequence.Append(text.transform.DOScale(new Vector3(1.5f, 1.5f, 1f), duration).SetEase(Ease.InOutExpo));
        sequence.Join(text.DOBlendableColor(toColor, duration));
        sequence.Join(text.DOText(value.ToString(), duration));

        sequence.Append(text.transform.DOScale(Vector3.one, duration * 0.5f).SetEase(Ease.Linear));

        sequence.Play();
    }
}
