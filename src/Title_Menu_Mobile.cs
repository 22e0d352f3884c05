/*
 * Builds and drives a two-page title menu, with normal and mew pages, by pointer and arrow
 * buttons, and reports choices through events. Init must run first: it inserts dividers, wires
 * pointer and arrow input, and picks the start page from the last save. Hover sets
 * _selectionIndex, UpdateMenu recolours and scales items from it and _pageIndex, and a click calls
 * Select, which raises the event for that page and index. The arrows flip the page and tween the
 * scroll content, raising OnMenuChange when the slide ends.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine.EventSystems;

public class Title_Menu_Mobile : TitleMenuBase
{
    public event Action OnNormalNewGameSelect;
    public event Action OnNormalContinueSelect;
    public event Action OnMewNewGameSelect;
    public event Action OnMewContinueSelect;
    public event Action OnSettingsSelect;
    public event Action OnMenuChange;

    /// <summary>
    /// -1 means nothing is highlighted; otherwise an index into the current page's text list.
    /// </summary>
    private int _selectionIndex;
    public int SelectionIndex
    {
        get { return _selectionIndex; }
    }

    public void Init()
    {
        // add H group dividers
        for (int i = texts.Count - 1; i > 0; i--)
        {
            int siblingIndex = texts[i].transform.GetSiblingIndex();
            GameObject go = GameObject.Instantiate(HGroupDividerPrefab, normalRectTransform);
            go.GetComponent<Image>().color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            go.transform.SetSiblingIndex(siblingIndex);
        }
        for (int i = mewGameTexts.Count - 1; i > 0; i--)
        {
            int siblingIndex = mewGameTexts[i].transform.GetSiblingIndex();
            GameObject go = GameObject.Instantiate(HGroupDividerPrefab, mewRectTransform);
            go.GetComponent<Image>().color = Color.white;
            go.transform.SetSiblingIndex(siblingIndex);
        }

        SetupPointerEvents(texts);
        SetupPointerEvents(mewGameTexts);

        leftArrow.OnButtonPress += LeftArrow_OnButtonPress;
        rightArrow.OnButtonPress += RightArrow_OnButtonPress;

        // The field starts at 0, so this first call changes it to -1 and also plays the select
        // sound.
        UpdateSelection(-1);

        // Opens on the mew page only when the last save written was the mew save file.
        SetPageIndex(Game.instance.saveManager.playerSaveObject.lastSave == SaveManager.MEW_SAVE_FILE_NAME ? 1 : 0);

        Game.instance.gameData.mew.isUnlocked
            .Subscribe(v =>
            {
                leftArrow.gameObject.SetActive(v);
                rightArrow.gameObject.SetActive(v);
                mewRectTransform.gameObject.SetActive(v);
                // Strings are refreshed because showing or hiding the mew page changes which texts
                // are on screen.
                LocalizationManager.instance.UpdateStrings();
            })
            .AddTo(subs);
        mewGameNotif.OnPointerClickAsObservable()
            .Subscribe(_ =>
            {
                // The notification reuses the right-arrow path, so a click flips the page just as
                // the arrow does.
                RightArrow_OnButtonPress();
            })
            .AddTo(subs);

        //text key updating stuff
        string normalNewGameStr = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01); //"New Game";
        // Adds " +" to the first item while mew is unlocked; this is read once here and again only
        // on a language change.
        texts[0].text = Game.instance.gameData.mew.isUnlocked.Value ? string.Format("{0} +", normalNewGameStr) : normalNewGameStr;
        LocalizationManager.instance.OnLanguageChanged += Instance_OnLanguageChanged;
    }

    void UpdateSelection(int index)
    {
        // The select sound plays only on a real change, so repeated hovers over one item stay
        // silent; the menu is refreshed either way.
        if (_selectionIndex != index)
        {
            _selectionIndex = index;
            Game.instance.audioManager.PlayButtonSelect();
        }
        UpdateMenu();
    }

    public void UpdateMenu()
    {
        // normal
        if (_pageIndex == 0)
        {
            topLine.color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            bottomLine.color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
            // On the normal page the paw fades out and the notification fades in; the mew branch
            // below mirrors this.
            paw.DOFade(0, 0.25f).SetEase(Ease.InCubic);
            mewGameNotifCanvasGroup.DOFade(1, 0.25f).SetEase(Ease.OutCubic);

            for (int i = 0; i < mewGameTexts.Count; i++)
            {
                // Kills any running scale tween on the hidden page's items and returns them to
                // scale 1, so a highlight does not stay enlarged after a page switch.
                mewGameTexts[i].transform.DOKill();
                mewGameTexts[i].transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
            }

            for (int i = 0; i < texts.Count; i++)
            {
                // This compares references, so it matches the item at index 1, the continue entry;
                // with no save it is drawn grey and gets no highlight or scale tween. texts must
                // hold at least two entries for this index.
                if (texts[i] == texts[1] && Game.instance.saveManager.HasSavedGame() == false)
                {
                    texts[i].color = Color.gray;
                }
                else
                {
                    texts[i].color = Game.instance.staticGameData.values.typography.lightBrownTextColor;

                    if (i == _selectionIndex)
                    {
                        texts[i].color = Game.instance.staticGameData.values.typography.goldTextColor;
                        // The selected item grows to 1.25 with an ease-out; every other enabled
                        // item eases back to 1.
                        texts[i].transform.DOScale(1.25f, 0.2f).SetEase(Ease.OutExpo);
                    }
                    else
                    {
                        texts[i].transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
                    }
                }
            }
        }

        // mew
        if (_pageIndex == 1)
        {
            topLine.color = Color.white;
            bottomLine.color = Color.white;
            paw.DOFade(1, 0.25f).SetEase(Ease.OutCubic);
            mewGameNotifCanvasGroup.DOFade(0, 0.25f).SetEase(Ease.InCubic);

            for (int i = 0; i < texts.Count; i++)
            {
                texts[i].transform.DOKill();
                texts[i].transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
            }

            for (int i = 0; i < mewGameTexts.Count; i++)
            {
                // Same rule as the normal page, checked against the mew save instead.
                if (mewGameTexts[i] == mewGameTexts[1] && Game.instance.saveManager.HasSavedMewGame() == false)
                {
                    mewGameTexts[i].color = Color.gray;
                }
                else
                {
                    mewGameTexts[i].color = Color.white;

                    if (i == _selectionIndex)
                    {
                        mewGameTexts[i].color = Game.instance.staticGameData.values.typography.goldTextColor;
                        mewGameTexts[i].transform.DOScale(1.25f, 0.2f).SetEase(Ease.OutExpo);
                    }
                    else
                    {
                        mewGameTexts[i].transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
                    }
                }
            }
        }
    }

    void Select()
    {
        // After Dispose, clicks still in flight are ignored.
        if (subs.IsDisposed)
        {
            return;
        }

        // A click with nothing hovered, such as after the pointer has left, does nothing.
        if (_selectionIndex < 0)
        {
            return;
        }

        // normal
        if (_pageIndex == 0)
        {
            // Only indices 0 and 1 raise an event; any other index falls through silently.
            switch (_selectionIndex)
            {
                case 0:
                    if (OnNormalNewGameSelect != null)
                    {
                        OnNormalNewGameSelect();
                    }
                    break;

                case 1:
                    if (OnNormalContinueSelect != null)
                    {
                        OnNormalContinueSelect();
                    }
                    break;
            }
        }

        // mew
        if (_pageIndex == 1)
        {
            switch (_selectionIndex)
            {
                case 0:
                    if (OnMewNewGameSelect != null)
                    {
                        OnMewNewGameSelect();
                    }
                    break;

                case 1:
                    if (OnMewContinueSelect != null)
                    {
                        OnMewContinueSelect();
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The parameter hides the field of the same name, so each call works only on the list passed
    /// in.
    /// </summary>
    private void SetupPointerEvents(List<TextMeshProUGUI> texts)
    {
        for (int i = 0; i < texts.Count; i++)
        {
            var text = texts[i];

            // mouse move in and out
            text.OnPointerEnterAsObservable()
                .SubscribeWithState(i, (e, idx) =>
                {
                    UpdateSelection(idx);
                })
                .AddTo(subs);
            text.OnPointerExitAsObservable()
                .SubscribeWithState(i, (e, idx) =>
                {
                    UpdateSelection(-1);
                })
                .AddTo(subs);

            // mouse down
             text.OnPointerDownAsObservable()
                .SubscribeWithState2(i, text, (e, idx, txt) =>
                {
                    // Press feedback sets scale at once, not by tween; release resets it to 1, and
                    // the next UpdateMenu tweens it again.
                    txt.transform.localScale = new Vector3(0.9f, 0.9f, 1);
                })
                .AddTo(subs);

            // mouse up
            text.OnPointerUpAsObservable()
                .SubscribeWithState2(i, text, (e, idx, txt) =>
                {
                    txt.transform.localScale = Vector3.one;
                })
                .AddTo(subs);

            // mouse click
            text.OnPointerClickAsObservable()
                .Subscribe(e =>
                {
                    // Select reads _selectionIndex, set by the pointer-enter handler, and not this
                    // item's index.
                    Select();
                })
                .AddTo(subs);
        }
    }

    /// <summary>
    /// Runs after _pageIndex has been flipped. The page being left is put at 0, so it shows first,
    /// and the incoming page is put 620 units to its left; the content then slides right to bring
    /// it in.
    /// </summary>
    public void ScrollLeft()
    {
        var scrollStart = -540;
        var scrollEnd = -620;
        var scrollGap = 80;

        // -540 is the content's resting x, the same value SetPageIndex uses, so every slide starts
        // from one known place.
        scrollRectContentTransform.anchoredPosition = new Vector2(scrollStart, 0);

        if (_pageIndex == 0)
        {
            normalRectTransform.anchoredPosition = new Vector2(scrollEnd, 0);
            mewRectTransform.anchoredPosition = new Vector2(0, 0);
        }
        if (_pageIndex == 1)
        {
            normalRectTransform.anchoredPosition = new Vector2(0, 0);
            mewRectTransform.anchoredPosition = new Vector2(scrollEnd, 0);
        }

        // Killing a running slide lets quick repeat presses restart cleanly from the reset
        // position.
        scrollRectContentTransform.DOKill();
        // 80 lies 620 from the start value -540, matching the incoming page's offset;
        // ScrollRight's -1160 is 620 the other way.
        scrollRectContentTransform.DOLocalMoveX(scrollGap, 0.25f)
            .OnComplete(() =>
            {
                if (OnMenuChange != null)
                {
                    OnMenuChange();
                }
            });
    }

    public void ScrollRight()
    {
        var scrollStart = -540;
        // The incoming page is placed 620 units to the right here, mirroring ScrollLeft.
        var scrollEnd = 620;
        var scrollGap = -1160;

        scrollRectContentTransform.anchoredPosition = new Vector2(scrollStart, 0);

        if (_pageIndex == 0)
        {
            normalRectTransform.anchoredPosition = new Vector2(scrollEnd, 0);
            mewRectTransform.anchoredPosition = new Vector2(0, 0);
        }
        if (_pageIndex == 1)
        {
            normalRectTransform.anchoredPosition = new Vector2(0, 0);
            mewRectTransform.anchoredPosition = new Vector2(scrollEnd, 0);
        }

        scrollRectContentTransform.DOKill();
        scrollRectContentTransform.DOLocalMoveX(scrollGap, 0.25f)
            .OnComplete(() =>
            {
                if (OnMenuChange != null)
                {
                    OnMenuChange();
                }
            });
    }

    void LeftArrow_OnButtonPress()
    {
        // With only two pages, 1 - index toggles between 0 and 1, so left and right both reach the
        // other page.
        _pageIndex = 1 - _pageIndex;

        // If continue was highlighted and the new page has no save, the highlight moves to new
        // game, so a grey entry is not left selected.
        if (_selectionIndex == 1 && (_pageIndex == 1 ? Game.instance.saveManager.HasSavedMewGame() : Game.instance.saveManager.HasSavedGame()) == false)
        {
            // Written straight to the field, so the UpdateSelection call below sees no change and
            // plays no select sound for this adjustment.
            _selectionIndex = 0;
        }

        ScrollLeft();
        UpdateSelection(_selectionIndex);
		Game.instance.audioManager.PlayButtonPress(false);
    }

    void RightArrow_OnButtonPress()
    {
        _pageIndex = 1 - _pageIndex;

        if (_selectionIndex == 1 && (_pageIndex == 1 ? Game.instance.saveManager.HasSavedMewGame() : Game.instance.saveManager.HasSavedGame()) == false)
        {
            _selectionIndex = 0;
        }

        ScrollRight();
        UpdateSelection(_selectionIndex);
		Game.instance.audioManager.PlayButtonPress(false);
    }

    /// <summary>
    /// Places the pages at once with no tween, and does not raise OnMenuChange: the shown page sits
    /// at 0 and the other at -620.
    /// </summary>
    public void SetPageIndex(int index)
    {
        _pageIndex = index;
        scrollRectContentTransform.anchoredPosition = new Vector2(-540, 0);

        if (_pageIndex == 0)
        {
            normalRectTransform.anchoredPosition = new Vector2(0, 0);
            mewRectTransform.anchoredPosition = new Vector2(-620, 0);
            // Paw and notification alphas are set directly here, since UpdateMenu below only
            // starts fades toward these same values.
            paw.SetAlpha(0);
            mewGameNotifCanvasGroup.alpha = 1f;
        }
        if (_pageIndex == 1)
        {
            normalRectTransform.anchoredPosition = new Vector2(-620, 0);
            mewRectTransform.anchoredPosition = new Vector2(0, 0);
            paw.SetAlpha(1);
            mewGameNotifCanvasGroup.alpha = 0f;
        }

        UpdateMenu();
    }

    void Instance_OnLanguageChanged()
    {
        string normalNewGameStr = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01); //"New Game";
        texts[0].text = Game.instance.gameData.mew.isUnlocked.Value ? string.Format("{0} +", normalNewGameStr) : normalNewGameStr;
    }

    void OnDestroy()
    {
        // Detaches the handler so the localization manager stops calling into this destroyed menu.
        LocalizationManager.instance.OnLanguageChanged -= Instance_OnLanguageChanged;
    }
}
