/*
 * Fades a CanvasGroup in and out on unscaled time, so the fades still run when timeScale is zero.
 * Show activates the object before fading to full. Hide fades to zero and then deactivates the
 * object. Each call kills any running fade first, so the most recent call wins.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(CanvasGroup))]
public class UIPanel : MonoBehaviour {

    [SerializeField] protected CanvasGroup cg;
    
    protected virtual void Awake() {
        cg.alpha = 0f;
    }

    public void Show() {   
        cg.gameObject.SetActive(true);

        // reset tween
        cg.DOKill();

        cg.DOFade(1f, 0.35f)
            .SetUpdate(true)
            .OnStart(() => {
                cg.interactable = true;
                cg.blocksRaycasts = true;
            });
    }

    public void Hide() {
        // reset tween
        cg.DOKill();

        cg.DOFade(0f, 0.25f)
            .SetUpdate(true)
            .OnStart(() => {
                cg.interactable = false;
                cg.blocksRaycasts = false;
            })
            .OnComplete(() => {
                cg.gameObject.SetActive(false);
                cg.alpha = 0f;
            });
    }
}
