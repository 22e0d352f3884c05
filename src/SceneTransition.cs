/*
 * Drives a loading overlay. Setting maskValue sets the panel image's alpha, and gives the loading
 * icon and every child TextMeshPro label the panel's inverted colour at that alpha. While enabled,
 * a 0.3-second interval that ignores time scale reveals the labels in turn, and the icon pulses in
 * scale. Disabling disposes the interval, stops the pulse and hides everything. Awake must run
 * before maskValue is set, since it collects the panel and labels.
 */
using System;
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class SceneTransition : MonoBehaviour {
    private float _maskValue;

    private Image panel;
    private TextMeshProUGUI[] loadingText;

    [SerializeField] private Image loadingIcon;

    private readonly CompositeDisposable sub = new CompositeDisposable();

    public Color maskColor {
        get => panel.color;
        set => panel.color = value;
    }

    public float maskValue {
        get => _maskValue;
        set {
            var c = panel.color;
            // The panel's alpha and _maskValue stay equal; the panel's other channels are left
            // unchanged.
            c.a = _maskValue = value;
            panel.color = c;

            for (var i = 0; i < loadingText.Length; ++i)
                loadingText[i].color = new Color(1f - c.r, 1f - c.g, 1f - c.b, value);

            loadingIcon.color = new Color(1f - c.r, 1f - c.g, 1f - c.b, value);
        }
    }

    void Awake() {
        panel = GetComponent<Image>();
        loadingText = GetComponentsInChildren<TextMeshProUGUI>(true);

        loadingIcon.enabled = false;
    }

    private void OnEnable() {
        int current = 0;

        foreach (var txtObj in loadingText)
            txtObj.enabled = false;

        Observable.Interval(TimeSpan.FromSeconds(0.3f), Scheduler.MainThreadIgnoreTimeScale)
                  .Subscribe(_ => {
                      loadingText[0].enabled = true; // Ham character.
                      // current cycles 0 to 3: at 0 every label after the first is hidden, then
                      // ticks 1, 2 and 3 reveal labels 1, 2 and 3, so loadingText needs at least
                      // four entries.
                      if (current == 0) {
                          // Loop.
                          for (int i = 1; i < loadingText.Length; ++i)
                              loadingText[i].enabled = false;
                      }
                      else {
                          loadingText[current].enabled = true; // Others.
                      }

                      // Update loop counter.
                      current = (current + 1) % 4;
                  })
                  .AddTo(sub);

        loadingIcon.enabled = true;
        // Killing first stops any earlier pulse before an endless yoyo to 1.25 scale starts.
        loadingIcon.rectTransform.DOKill();
        loadingIcon.rectTransform.DOScale(new Vector3(1.25f, 1.25f, 1f), 0.3f).SetLoops(-1, LoopType.Yoyo);
    }

    private void OnDisable() {
        sub.Clear();

        for (int i = 0; i < loadingText.Length; ++i)
            loadingText[i].enabled = false;

        loadingIcon.rectTransform.DOKill();
        loadingIcon.rectTransform.localScale = new Vector3(1f, 1f, 1f);

        loadingIcon.enabled = false;
    }
}
