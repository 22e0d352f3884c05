/*
 * Turns a press-and-release on the attached Button into an OnButtonPress event, and dims the icon
 * while the component is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UniRx.Triggers;

public class IconButton: MonoBehaviour
{
    [SerializeField]
    public Image icon;

    [SerializeField]
    public Image disableIcon;

    protected Button button;

    public event Action OnButtonPress;

    protected virtual void Awake()
    {
        button = GetComponent<Button>();
        button.OnPointerDownAsObservable().SubscribeWithState(button, (e, btn) => {
          
            // Each release after a press raises the event once; Take(1) ends the wait so that
            // later releases do not fire again.
            btn.OnPointerUpAsObservable()
                .Take(1)
                .Subscribe(_ =>
                {
                    if (OnButtonPress != null)
                        OnButtonPress();
                });
        });
    }

    public void SetIcon(Sprite s)
    {
        icon.sprite = s;
    }

    protected virtual void OnEnable()
    {
        if (icon != null)
            icon.SetAlpha(1);
    }

    protected virtual void OnDisable()
    {
        if (icon != null)
            icon.SetAlpha(0.32f);
    }
}
