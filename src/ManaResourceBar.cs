/*
 * Each overcharge bar shows one extra multiple of max. Bar i fills by (value - (i+1)*max)/max,
 * clamped to 0..1, and its width is tweened over 0.2 s.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ManaResourceBar : ResourceBar
{
    [SerializeField] protected List<Image> overchargeBars;

    public void UpdateOverchargeBar(int value, int max)
    {
        for (int i = 0; i < overchargeBars.Count; i++) {
            // Example: value 250 and max 100 give fills of 1, 0.5 and 0 for bars 0, 1 and 2.
            float fill = Mathf.Clamp01((float)(value - (i + 1) * max) / max);
            Action<int ,float> func = (idx, proportion) => 
            { 
                DOTween.To(() => overchargeBars[idx].rectTransform.sizeDelta, 
                    v2 => overchargeBars[idx].rectTransform.sizeDelta = v2, 
                    new Vector2(proportion * backgroundBar.rectTransform.rect.width, backgroundBar.rectTransform.rect.height), 
                    0.2f);
            };
            func(i, fill);
        }
    }

}
