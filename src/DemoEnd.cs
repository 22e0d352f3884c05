/*
 * Shows an end-of-demo menu with two texts, buy now at index 0 and return to title at index 1,
 * driven by pointer events on the texts and by PlayerAction events from the game stream. Both
 * input paths go through UpdateSelection, which highlights one text, and Select, which acts on
 * whatever selectionIndex holds. Buying opens the Steam store overlay; returning resets the game,
 * loads the Title scene and sets started so later selections do nothing.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Steamworks;

public class DemoEnd : MonoBehaviour
{
    [SerializeField] private Image title = null;
    [SerializeField] private TextMeshProUGUI buyNowText = null;
    [SerializeField] private TextMeshProUGUI returnToTitleText = null;

    /// <summary>
    /// -1 means nothing is highlighted; otherwise it is an index into texts, in the order Start
    /// adds them.
    /// </summary>
    private int selectionIndex = -1;
    private IList<TextMeshProUGUI> texts = new List<TextMeshProUGUI>();
    private CompositeDisposable subs = new CompositeDisposable();

    private bool started = false;

    void Awake()
    {
        title.sprite = LocalizationManager.instance.GetTitleSprite(LocalizationManager.instance.currentLanguage);
    }

    void Start()
    {
        Game.instance.input.SetInputState(InputHandler.InputState.Window);
        Game.instance.EnableCursor();

        texts.Add(buyNowText);
        texts.Add(returnToTitleText);

        
        for (var i = 0; i < texts.Count; i++)
        {
            var text = texts[i];
            text.OnPointerEnterAsObservable().SubscribeWithState(i, (e, idx) =>
            {
                UpdateSelection(idx);
            }).AddTo(subs);

            text.OnPointerExitAsObservable().SubscribeWithState(i, (e, idx) =>
            {
                // Clearing selectionIndex first means UpdateSelection sees no change, so no select
                // sound plays; it only resets every text to the plain colour and scale 1.
                selectionIndex = -1;
                UpdateSelection(selectionIndex);
            }).AddTo(subs);
            
            text.OnPointerDownAsObservable().SubscribeWithState2(i, text, (e, idx, txt) =>
            {
                // Pressing shrinks the text to 0.9; the next pointer-up on it restores scale 1 and
                // runs Select, which uses the index set earlier by pointer-enter.
                txt.transform.localScale = new Vector3(0.9f, 0.9f, 1.0f);
                txt.OnPointerUpAsObservable().Where(_ => !started).Take(1).Subscribe(e2 =>
                {
                    txt.transform.localScale = Vector3.one;
                    Select();
                });
            }).AddTo(subs);
        }
        
        Game.instance.input.HasController.Subscribe(v =>
        {
            if (v)
            {
                selectionIndex = 0;
                // With a saved game present, the controller highlight starts on return to title
                // (index 1) instead of buy now.
                if (Game.instance.saveManager.HasSavedGame()) selectionIndex = 1;
                UpdateSelection(selectionIndex);
            }
        }).AddTo(this);

        Game.gameStream.EventsOfType<PlayerAction>().Subscribe(a =>
        {
            var newSelection = -1;
            switch (a.type)
            {
                case PlayerAction.ActionType.UI_UP:
                    // Up from 0 gives -1 and down from 1 gives 2, and both are ignored, so the
                    // selection stays put; from -1 only down moves, landing on 0.
                    newSelection = selectionIndex - 1;
                    if (newSelection >= 0) UpdateSelection(newSelection);
                    break;
                case PlayerAction.ActionType.UI_DOWN:
                    newSelection = selectionIndex + 1;
                    if (newSelection < texts.Count) UpdateSelection(newSelection);
                    break;
                case PlayerAction.ActionType.UI_NEXT:
                    Select();
                    break;
            }
            
        }).AddTo(this);
        
        UpdateSelection(selectionIndex);
        
        Game.instance.audioManager.PlayMusic(SoundEffect.VictoryMusic);
        
        
    }

    /// <summary>
    /// The select sound plays only when the index changes. The chosen text turns gold and tweens to
    /// scale 1.25 over 0.2 s, the others go light brown at scale 1, and an index of -1 resets them
    /// all.
    /// </summary>
    private void UpdateSelection(int index)
    {
        if (selectionIndex != index)
        {
            selectionIndex = index;
            Game.instance.audioManager.PlayButtonSelect();
        }
        for (var i = 0; i < texts.Count; i++)
        {
            texts[i].color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            if (i == selectionIndex)
            {
                texts[i].color = Game.instance.staticGameData.values.typography.goldTextColor;
                
                texts[i].transform.DOScale(1.25f, 0.2f).SetEase(Ease.OutBack);
            }
            else
            {
                texts[i].transform.DOScale(1f, 0.2f).SetEase(Ease.InQuad);
            }
        }
    }

    private void Select()
    {
        if (started) return;
        
        if (selectionIndex < 0) return;
        
        // The store overlay does not set started, so buy now can be chosen repeatedly.
        if (texts[selectionIndex] == buyNowText)
        {
            SteamFriends.ActivateGameOverlayToStore((AppId_t)GardaroConstants.SteamAppId,
                EOverlayToStoreFlag.k_EOverlayToStoreFlag_AddToCartAndShow);
        }
        else if (texts[selectionIndex] == returnToTitleText)
        {
            started = true;
            
            Game.instance.Reset();
            Game.instance.sceneManager.ChangeScene("Title", null, f =>
            {
                if (f >= 0.9f)
                {
                    Game.instance.LateReset();
                }
            });
        }
    }

    public void OnTitleAppeared()
    {
    }
}
