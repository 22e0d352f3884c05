/*
 * Fills a quest toast with a title, description and progress, passing the counts to a ResourceBar
 * for its fill and writing them as "progress/progressMax" text.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QuestNotification : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI titleText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private ResourceBar progressBar;
    [SerializeField]
    private TextMeshProUGUI progressText;

    public void UpdateToast(string title, string description, int progress, int progressMax) {
        titleText.text = title;
        descriptionText.text = description;
        // UpdateBar animates by default, so the fill tweens to its new width.
        progressBar.UpdateBar(progress, progressMax);
        progressText.text = String.Format("{0}/{1}", progress, progressMax);
    }
}
