/*
 * Shows value out of max by sizing the foreground image to that fraction of the background image's
 * width, tweening or setting it at once, and writes the value into an optional label.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResourceBar : MonoBehaviour {
    [SerializeField] protected Image backgroundBar;
    [SerializeField] protected Image foregroundBar;
    [SerializeField] protected TextMeshProUGUI foregroundText;

    public void UpdateBar(int value, int max, bool animated = true) {
        // Clamp01 keeps the fill inside the background: value 150 of max 100 gives 1, a negative
        // value gives 0.
        var percentage = Mathf.Clamp01((float) value / max);
        var rect = backgroundBar.rectTransform.rect;
        var newSize = new Vector2(percentage * rect.width, rect.height);
        if (animated)
            foregroundBar.rectTransform.DOSizeDelta(newSize, 0.2f);
        else
            foregroundBar.rectTransform.sizeDelta = newSize;
        UpdateBarText(value.ToString());
    }

    public void UpdateBarText(string value) {
        if (null == foregroundText)
            return;
        foregroundText.text = value;
    }

    public void ChangeBar(Sprite sprite) {
        foregroundBar.sprite = sprite;
    }
}
