/*
 * Drives a character's attack nudge and fades by tweening its transform and the materials of all
 * child SkinnedMeshRenderers gathered in Awake. Each coroutine waits as long as its tween, so a
 * caller yielding on it resumes once the effect ends.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class CharController : MonoBehaviour {
    private SkinnedMeshRenderer[] m_MeshRenderers;
    
    private void Awake() {
        m_MeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
    }

    public IEnumerator AttackCoroutine() {
        // Punches 0.1 units along the object's right axis and springs back within 0.25 seconds.
        Vector3 punch = transform.right * 0.1f;
        transform.DOPunchPosition(punch, 0.25f, 1, 1);
        yield return new WaitForSeconds(0.25f);
    }

    public void SetColorAlpha(float value) {
        int rendererCount = m_MeshRenderers.Length;
        for (int i = 0; rendererCount > i; i++) {
            Color color = m_MeshRenderers[i].material.color;
            color.a = value;
            m_MeshRenderers[i].material.color = color;
        }
    }

    public IEnumerator FadeInCoroutine() {
        // Alpha is forced to 0 first so the 0.1 second tween always starts fully transparent.
        SetColorAlpha(0.0f);
        int rendererCount = m_MeshRenderers.Length;
        for (int i = 0; rendererCount > i; i++) {
            m_MeshRenderers[i].material.DOFade(1.0f, 0.1f);
        }
        yield return new WaitForSeconds(0.1f);
    }

    public IEnumerator FadeOutCoroutine() {
        int rendererCount = m_MeshRenderers.Length;
        for (int i = 0; rendererCount > i; i++) {
            m_MeshRenderers[i].material.DOFade(0.0f, 0.25f);
        }
        yield return new WaitForSeconds(0.25f);
    }
    
}
