/*
 * Keeps a looping bob animation on the notification for the second page while the menu is enabled,
 * and shows or hides that notification as the unlock flag changes. Subscriptions go into a shared
 * CompositeDisposable that subclasses also fill; it is released only by Dispose.
 */
using DG.Tweening;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class TitleMenuBase : MonoBehaviour
{
    [SerializeField] protected GameObject HGroupDividerPrefab;

    [SerializeField] protected RectTransform normalRectTransform;
    [SerializeField] protected RectTransform mewRectTransform;
    [SerializeField] protected RectTransform scrollRectContentTransform;

    [SerializeField] protected System.Collections.Generic.List<TextMeshProUGUI> texts;
    [SerializeField] protected System.Collections.Generic.List<TextMeshProUGUI> mewGameTexts;
    [SerializeField] protected IconButton leftArrow;
    [SerializeField] protected IconButton rightArrow;
    [SerializeField] protected GamepadButton leftButtonHint;
    [SerializeField] protected GamepadButton rightButtonHint;

    [SerializeField] protected Image topLine;
    [SerializeField] protected Image bottomLine;
    [SerializeField] protected Image paw;

    [SerializeField] protected Button mewGameNotif;
    [SerializeField] protected CanvasGroup mewGameNotifCanvasGroup;
    [SerializeField] protected RectTransform mewGameNotifRectTransform;

    /// <summary>
    /// 0 selects the normal page and 1 the mew page; subclasses switch on exactly these two values.
    /// </summary>
    protected int _pageIndex;
    public int PageIndex
    {
        get { return _pageIndex; }
    }

    /// <summary>
    /// Subclasses check IsDisposed on this to ignore input after Dispose.
    /// </summary>
    protected CompositeDisposable subs = new CompositeDisposable();

    protected void OnEnable()
    {
        mewGameNotifRectTransform.DOKill();
        // Moves the notification up by 3 units over 0.25 s and back, forever (-1 loops, yoyo); the
        // DOKill above stops a bob from an earlier enable from stacking with this one.
        mewGameNotifRectTransform.DOBlendableLocalMoveBy(new Vector3(0, 3, 0), 0.25f).SetLoops(-1, LoopType.Yoyo);

        mewGameNotifCanvasGroup.DOKill();
        // isUnlocked is observed, so the notification toggles whenever unlocking happens, not only
        // at enable time.
        Game.instance.gameData.mew.isUnlocked
            .Subscribe(v =>
            {
                mewGameNotifCanvasGroup.gameObject.SetActive(v);
            })
            .AddTo(subs);
    }

    protected void OnDisable()
    {
        mewGameNotifRectTransform.DOKill();
        mewGameNotifCanvasGroup.DOKill();
    }

    public void Dispose()
    {
        subs.Dispose();
    }
}
