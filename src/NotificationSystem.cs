/*
 * Slides a single quest notification in, holds it, then slides it back out. Start sets a static
 * current reference so other code can reach the instance.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class NotificationSystem : MonoBehaviour
{
    public static NotificationSystem current;
    public QuestNotification notification;
    public float notificationShowDuration = 0.225f;
    public float notificationHideDuration = 0.195f;
    public float notificationDuration = 1.5f;

    void Start()
    {
        current = this;
        // Places the notification one full height above its rest position, which is where each
        // show starts from.
        notification.transform.localPosition = new Vector3(0, (notification.transform as RectTransform).rect.height, 0);
        notification.enabled = false;
    }

    public void Shownotification() 
    {
        // The enabled flag marks a sequence that is still playing, so calls made during it are
        // ignored.
        if (notification.enabled) {
            return;
        }
        notification.enabled = true;
        float height = (notification.transform as RectTransform).rect.height;
        Sequence s = DG.Tweening.DOTween.Sequence();
        var t1 = notification.transform.DOLocalMoveY(0, notificationShowDuration, false).SetEase(Ease.OutSine);
        var t2 = notification.transform.DOLocalMoveY(height, notificationHideDuration, false).SetEase(Ease.InSine);
        // With the default values the whole run takes 0.225 + 1.5 + 0.195 = 1.92 seconds.
        s.Append(t1).AppendInterval(notificationDuration).Append(t2).OnComplete(() => 
        {
            notification.enabled = false;
        }).Play();

    }

    void Update()
    {
        if (Debug.isDebugBuild && Input.GetMouseButtonDown(0)) {
            this.Shownotification();
        }
    }
}
