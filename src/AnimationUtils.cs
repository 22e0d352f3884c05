/*
 * Tweens a TextMeshPro label with DOTween: after a delay it grows to 1.5x while blending its
 * colour and typing in the value, then shrinks back to normal scale.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

// utility wrapper for tweening for animating sprites, text
public class AnimationUtils 
{
  // animate damage
  public static void AnimateText<T>(ref TextMeshProUGUI text, T value, float duration, float delay, Color fromColor, Color toColor)
  {
    text.color = fromColor;

    Sequence mySequence = DOTween.Sequence();
    mySequence.AppendInterval(delay);
    mySequence.Append(text.transform.DOScale(new Vector3(1.5f, 1.5f, 1f), duration).SetEase(Ease.InOutExpo));
    // Join runs the colour and text tweens alongside the scale-up, and the final shrink takes half
    // as long.
    mySequence.Join(text.DOBlendableColor(toColor, duration));
    mySequence.Join(text.DOText(value.ToString(), duration, true));
    mySequence.Append(text.transform.DOScale(new Vector3(1f, 1f, 1f), duration * 0.5f).SetEase(Ease.Linear));
    mySequence.Play();
  }
}
