/*
 * A selectable info panel: callers fill its level text, timestamp and render-texture preview
 * through the setters, and OnSelect listeners are told when its button is released, after a click
 * sound played on press.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CloudInfoPanel : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI levelText;
    [SerializeField]
    private RawImage rawImage;
    [SerializeField]
    private Button btn;
    [SerializeField]
    private TMPro.TextMeshProUGUI timestampText;

    public event Action OnSelect; 
	
	void Start ()
    {
        btn.OnPointerDownAsObservable()
            .Subscribe(e =>
            {
                Game.instance.audioManager.PlayEffect(SoundEffect.ButtonPress);
            }).AddTo(this);

        // Selection fires on pointer up; the null check keeps a panel with no listeners from
        // throwing.
        btn.OnPointerUpAsObservable()
            .Subscribe(e =>
            {
                // Invoke callback
                if (OnSelect != null) OnSelect();
            }).AddTo(this);
	}

    public void SetRenderTexture(RenderTexture rt)
    {
        rawImage.texture = rt;
    }

    public void SetTimestamp(DateTime datetime)
    {
        // Day, month, four-digit year and a 24-hour clock; '/' becomes the current culture's date
        // separator.
        timestampText.text = datetime.ToString("dd/MM/yyyy HH:mm");
    }

    public void SetLevel(int level)
    {
        levelText.text = string.Format(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT), level);
    }
}
