/*
 * Fades a quest object's sprites in and out and announces the end of each fade on the game stream.
 * Show fades from 0 to 1 and publishes OBJECT_SHOWN after fadeTime. Hide fades to 0, then
 * deactivates the object and publishes OBJECT_HIDDEN. SetActive switches at once, at full opacity.
 */
using System;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using UniRx;
using UnityEngine;

public class QuestObject : MonoBehaviour {
    public string id;
    private float fadeTime = 0.5f;

    private SpriteRenderer[] renderers;
    private IDisposable hideTimer;

    public bool isActive {
        get {
            return gameObject.activeInHierarchy;
        }
    }

    private void Awake() {
        // Includes inactive children so that sprites under disabled objects fade too.
        renderers = GetComponentsInChildren<SpriteRenderer>(true);
        for (var i = 0; i < renderers.Length; i++) {
            var r = renderers[i];
            r.DOKill();
            // Starts transparent and inactive until it is shown.
            r.SetAlpha(0);
        }
        gameObject.SetActive(false);
    }

    public void SetActive(bool active) {
        gameObject.SetActive(active);
        for (var i = 0; i < renderers.Length; i++) {
            var r = renderers[i];
            r.DOKill();
            r.SetAlpha(1);
        }
    }

    public void Show() {
        // Cancels a pending Hide so that it cannot deactivate the object after it is shown again.
        hideTimer?.Dispose();
        gameObject.SetActive(true);
        for (var i = 0; i < renderers.Length; i++) {
            var r = renderers[i];
            r.DOKill();
            r.SetAlpha(0);
            r.DOFade(1, fadeTime);
        }
        Observable.Timer(TimeSpan.FromSeconds(fadeTime)).Subscribe(_ => {
            Game.gameStream.Publish(new QuestEvent() { type = QuestEvent.EventType.OBJECT_SHOWN });
        }).AddTo(this);
    }

    public void Hide() {
        for (var i = 0; i < renderers.Length; i++) {
            var r = renderers[i];
            r.DOKill();
            r.SetAlpha(1);
            r.DOFade(0, fadeTime);
        }
        hideTimer = Observable.Timer(TimeSpan.FromSeconds(fadeTime)).Subscribe(_ => {
            gameObject.SetActive(false);
            Game.gameStream.Publish(new QuestEvent() { type = QuestEvent.EventType.OBJECT_HIDDEN });
        }).AddTo(this);
    }
}
