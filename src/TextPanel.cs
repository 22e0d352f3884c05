/*
 * Holds a heading and a subheading label, and SetData writes both strings straight into them.
 */
using UnityEngine;
using TMPro;

public class TextPanel : MonoBehaviour {

    /// Serialize fields

    [SerializeField] private TextMeshProUGUI text;
    [SerializeField] private TextMeshProUGUI subtext;

    /// Class implementation

    public void SetData(string text, string subtext) {
        this.text.text = text;
        this.subtext.text = subtext;
    }
}
