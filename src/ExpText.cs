/*
 * Lays out an experience number and an XP label side by side as one centered pair, with the label
 * at 65% of the number's font size.
 */
using UnityEngine;
using TMPro;
public class ExpText : MonoBehaviour
{
    [SerializeField]
    private TextMeshPro text;

    [SerializeField]
    private TextMeshPro xp;

    public void SetText(string text)
    {
        this.text.SetText(text);
    }

    public void SetFontSize(float fontSize)
    {
        this.text.fontSize = fontSize;
        this.xp.fontSize = fontSize * 0.65f;
    }

    public void SetAlpha(float alpha)
    {
        text.alpha = xp.alpha = alpha;
    }

    public void Center()
    {
        var expValues = text.GetPreferredValues();
        text.rectTransform.sizeDelta = expValues;
        var xpValues = xp.GetPreferredValues();

        float spacing = 0.06f;
        // Example: widths of 1.0 and 0.5 give a total of 1.56, which places the number at -0.28
        // and the label at 0.53, leaving a 0.06 gap.
        float width = expValues.x + xpValues.x + spacing;

        text.rectTransform.anchoredPosition = new Vector2(expValues.x/2-width/2, 0);
        this.xp.rectTransform.anchoredPosition = new Vector2(width/2-xpValues.x/2,0);
    }
}
