/*
 * Animates a RectMask2D's height to show a fraction of a button, as for a fill or progress reveal.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MaskedButton : MonoBehaviour
{
    [SerializeField] private Image baseImage;
    [SerializeField] private RectMask2D mask;
    [SerializeField] private Button button;

    public void UpdateButton(float t)
    {
        var buttonSize = button.GetComponent<RectTransform>().sizeDelta;
        // The mask keeps the button's width and a height of 1 + t times the button height; t 0.5
        // on a 40-high button gives 21.
        mask.rectTransform.DOSizeDelta(new Vector2(buttonSize.x, 1 + (t * buttonSize.y)), 0.35f, false);
    }

    public void Reset()
    {
        var buttonSize = button.GetComponent<RectTransform>().sizeDelta;
        // Snaps to the 1-unit minimum without animating.
        mask.rectTransform.sizeDelta = new Vector2(buttonSize.x, 1);
    }
}
