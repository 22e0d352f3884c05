/*
 * Runs a two-page title menu with a normal page and a mew page, each listing new game, continue
 * and settings, plus the arrows that move between the pages. Init builds the dividers and wires
 * pointer, controller, unlock and language subscriptions, so it must run before the menu takes
 * input. Controller and keyboard input reaches the menu through HandlePlayerAction. Pointer input
 * updates the same `_selectionIndex`, and that index applies to whichever page `_pageIndex` names.
 * Page turns are published on `Game.gameStream` as UI_PAGE_LEFT/UI_PAGE_RIGHT actions, and those
 * actions are what flip the page, slide it in and refresh the highlight.
 */
using DG.Tweening;
using System.Collections.Generic;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Title_Menu_Console : TitleMenuBase
{
  /// <summary>
  /// Select raises this and the next three events for the entry chosen on the current page.
  /// </summary>
  public event System.Action OnNormalNewGameSelect;
  public event System.Action OnNormalContinueSelect;
  public event System.Action OnMewNewGameSelect;
  public event System.Action OnMewContinueSelect;
  /// <summary>
  /// Raised from either page when the selection index is 2.
  /// </summary>
  public event System.Action OnSettingsSelect;
  /// <summary>
  /// Raised when a page-scroll tween finishes, not when the page index changes.
  /// </summary>
  public event System.Action OnMenuChange;

  /// <summary>
  /// -1 means nothing is highlighted. The field starts at 0, so the first `UpdateSelection(-1)` in
  /// Init counts as a change and plays the select sound.
  /// </summary>
  int _selectionIndex;
  public int SelectionIndex { get { return _selectionIndex; } }

  public void Init()
  {
    // Dividers
    for (int i = texts.Count - 1; i > 0; i--)
    {
      var siblingIndex = texts[i].transform.GetSiblingIndex();
      var go = GameObject.Instantiate(HGroupDividerPrefab, normalRectTransform);
      go.GetComponent<Image>().color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
      go.transform.SetSiblingIndex(siblingIndex);
    }

    for (int i = mewGameTexts.Count - 1; i > 0; i--)
    {
      var siblingIndex = mewGameTexts[i].transform.GetSiblingIndex();
      var go = GameObject.Instantiate(HGroupDividerPrefab, mewRectTransform);
      go.GetComponent<Image>().color = Color.white;
      go.transform.SetSiblingIndex(siblingIndex);
    }

    SetupPointerEvents(texts);
    SetupPointerEvents(mewGameTexts);

    leftArrow.OnButtonPress += LeftArrow_OnButtonPress;
    rightArrow.OnButtonPress += RightArrow_OnButtonPress;

    UpdateSelection(-1);

    // When a controller appears, a highlight is forced: continue (1) if a normal save exists, else
    // new game (0). This checks the normal save whichever page is showing.
    Game.instance.input.HasController.Subscribe(v =>
    {
      if (v)
      {
        _selectionIndex = 0;
        if (Game.instance.saveManager.HasSavedGame())
        {
          _selectionIndex = 1;
        }

        UpdateSelection(_selectionIndex);
      }
    }).AddTo(this);

    // Shows or hides everything needed to reach the mew page, then re-applies localized strings.
    Game.instance.gameData.mew.isUnlocked.Subscribe(v =>
    {
      leftArrow.gameObject.SetActive(v);
      rightArrow.gameObject.SetActive(v);
      mewRectTransform.gameObject.SetActive(v);
      leftButtonHint.gameObject.SetActive(v);
      rightButtonHint.gameObject.SetActive(v);
      LocalizationManager.instance.UpdateStrings();
    }).AddTo(subs);

    mewGameNotif.OnPointerClickAsObservable().Subscribe(_ =>
    {
      RightArrow_OnButtonPress();
    }).AddTo(subs);

    var normalNewGameStr = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01);
    // The " +" suffix is set only here and on language change, so it does not follow later unlock
    // changes.
    texts[0].text = Game.instance.gameData.mew.isUnlocked.Value ? string.Format("{0} +", normalNewGameStr) : normalNewGameStr;

    LocalizationManager.instance.OnLanguageChanged += Instance_OnLanguageChanged;
  }

  /// <summary>
  /// The select sound plays only when the index actually changes, but the visuals are always
  /// refreshed.
  /// </summary>
  void UpdateSelection(int index)
  {
    if (_selectionIndex != index)
    {
      _selectionIndex = index;
      Game.instance.audioManager.PlayButtonSelect();
    }
    UpdateMenu();
  }

  /// <summary>
  /// Restyles only the current page's entries. It resets the other page's scale after killing its
  /// tweens, so no entry stays enlarged after a page turn.
  /// </summary>
  public void UpdateMenu()
  {
    if (_pageIndex == 0)
    {
      topLine.color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
      bottomLine.color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
      paw.DOFade(0f, 0.25f).SetEase(Ease.InCubic);
      mewGameNotifCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutCubic);

      for (int i = 0; i < mewGameTexts.Count; i++)
      {
        mewGameTexts[i].transform.DOKill();
        mewGameTexts[i].transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear);
      }

      for (int i = 0; i < texts.Count; i++)
      {
        // The continue entry (index 1) is greyed out and skipped when there is no save, so it
        // never gets the gold highlight or scale.
        if (texts[i] == texts[1] && !Game.instance.saveManager.HasSavedGame())
        {
          texts[i].color = Color.gray;
          continue;
        }

        texts[i].color = Game.instance.staticGameData.values.typography.lightBrownTextColor;
        if (i == _selectionIndex)
        {
          texts[i].color = Game.instance.staticGameData.values.typography.goldTextColor;
          texts[i].transform.DOScale(Vector3.one * 1.25f, 0.2f).SetEase(Ease.OutExpo);
        }
        else
        {
          texts[i].transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear);
        }
      }
    }

    if (_pageIndex == 1)
    {
      topLine.color = Color.white;
      bottomLine.color = Color.white;
      paw.DOFade(1f, 0.25f).SetEase(Ease.OutCubic);
      mewGameNotifCanvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InCubic);

      for (int i = 0; i < texts.Count; i++)
      {
        texts[i].transform.DOKill();
        texts[i].transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear);
      }

      for (int i = 0; i < mewGameTexts.Count; i++)
      {
        if (mewGameTexts[i] == mewGameTexts[1] && !Game.instance.saveManager.HasSavedMewGame())
        {
          mewGameTexts[i].color = Color.gray;
          continue;
        }

        mewGameTexts[i].color = Color.white;
        if (i == _selectionIndex)
        {
          mewGameTexts[i].color = Game.instance.staticGameData.values.typography.goldTextColor;
          mewGameTexts[i].transform.DOScale(Vector3.one * 1.25f, 0.2f).SetEase(Ease.OutExpo);
        }
        else
        {
          mewGameTexts[i].transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear);
        }
      }
    }

  }

  /// <summary>
  /// Does nothing once the subscriptions are disposed or when nothing is highlighted.
  /// </summary>
  void Select()
  {
    if (subs.IsDisposed)
      return;

    if (_selectionIndex < 0)
      return;

    if (_pageIndex == 0)
    {
      switch (_selectionIndex)
      {
        case 0:
          OnNormalNewGameSelect?.Invoke();
          break;
        case 1:
          OnNormalContinueSelect?.Invoke();
          break;
        case 2:
          OnSettingsSelect?.Invoke();
          break;
      }
    }

    if (_pageIndex == 1)
    {
      switch (_selectionIndex)
      {
        case 0:
          OnMewNewGameSelect?.Invoke();
          break;
        case 1:
          OnMewContinueSelect?.Invoke();
          break;
        case 2:
          OnSettingsSelect?.Invoke();
          break;
      }
    }
  }

  /// <summary>
  /// Every handler is gated on `Cursor.visible`, so pointer events with a hidden cursor do not move
  /// the selection. Enter selects the entry's position `i`, exit clears the selection to -1, and
  /// click confirms through Select.
  /// </summary>
  void SetupPointerEvents(List<TMPro.TextMeshProUGUI> texts)
  {
    for (int i = 0; i < texts.Count; i++)
    {
      var text = texts[i];

      // `SubscribeWithState` hands each handler its own loop index.
      text.OnPointerEnterAsObservable().Where(_ => Cursor.visible).SubscribeWithState(i, (e, idx) =>
      {
        UpdateSelection(idx);
      }).AddTo(subs);

      text.OnPointerExitAsObservable().Where(_ => Cursor.visible).SubscribeWithState(i, (e, idx) =>
      {
        UpdateSelection(-1);
      }).AddTo(subs);

      text.OnPointerDownAsObservable().Where(_ => Cursor.visible).SubscribeWithState2(i, text, (e, idx, txt) =>
      {
        // Squashes the pressed entry, and pointer-up restores it. The running scale tweens are not
        // killed here.
        txt.transform.localScale = new Vector3(0.9f, 0.9f, 1f);
      }).AddTo(subs);

      text.OnPointerUpAsObservable().Where(_ => Cursor.visible).SubscribeWithState2(i, text, (e, idx, txt) =>
      {
        txt.transform.localScale = Vector3.one;
      }).AddTo(subs);

      text.OnPointerClickAsObservable().Where(_ => Cursor.visible).Subscribe(e =>
      {
        Select();
      }).AddTo(subs);
    }

    mewGameNotif.OnPointerClickAsObservable().Subscribe(_ =>
    {
      RightArrow_OnButtonPress();
    }).AddTo(subs);
  }

  /// <summary>
  /// Left and right step through indices 0 to 2 and skip continue when the current page has no save
  /// for it. Stepping past either end wraps and turns the page.
  /// </summary>
  public void HandlePlayerAction(PlayerAction a)
  {
    int result = Game.instance.input.HasController.Value ? 0 : -1;
    switch (a.type)
    {
      case PlayerAction.ActionType.UI_LEFT:
        // Example: on page 0 with no save, index 2 becomes 1 and is bumped to 0. From 0 it becomes
        // -1, which wraps to 2 and publishes a page-left. From -1, the result is -2, so nothing
        // happens.
        result = _selectionIndex - 1;

        if (result == 1 && _pageIndex == 0 && !Game.instance.saveManager.HasSavedGame())
        {
          result = 0;
        }

        if (result == 1 && _pageIndex == 1 && !Game.instance.saveManager.HasSavedMewGame())
        {
          result = 0;
        }

        if (result == -1)
        {
          result = 2;
          UpdateSelection(result);
          Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_PAGE_LEFT });
        }
        else if (result >= 0)
        {
          UpdateSelection(result);
          Game.instance.audioManager.PlayButtonPress(false);
        }
        break;
      case PlayerAction.ActionType.UI_RIGHT:
        // From -1 the result is 0, which selects the first entry. From 2 the result is 3, which
        // wraps to 0 and turns the page right. From 0 with no save it jumps to 2.
        result = _selectionIndex + 1;

        if (result == 1 && _pageIndex == 0 && !Game.instance.saveManager.HasSavedGame())
        {
          result = 2;
        }

        if (result == 1 && _pageIndex == 1 && !Game.instance.saveManager.HasSavedMewGame())
        {
          result = 2;
        }

        if (result == 3)
        {
          result = 0;
          UpdateSelection(result);
          Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_PAGE_RIGHT });
        }
        else if (result < 3)
        {
          UpdateSelection(result);
          Game.instance.audioManager.PlayButtonPress(false);
        }
        break;
      case PlayerAction.ActionType.UI_NEXT:
        Select();
        break;
      case PlayerAction.ActionType.UI_PAGE_LEFT:
        // With two pages, both directions toggle `_pageIndex` between 0 and 1. Without the unlock
        // nothing changes, but a wrap from UI_LEFT/UI_RIGHT has already moved the highlight.
        if (Game.instance.gameData.mew.isUnlocked.Value)
        {
          _pageIndex = 1 - _pageIndex;

          // Keeps the highlight off a continue entry that would be greyed out on the new page.
          if (_selectionIndex == 1 && !(_pageIndex == 1 ? Game.instance.saveManager.HasSavedMewGame() : Game.instance.saveManager.HasSavedGame()))
          {
            _selectionIndex = 0;
          }

          ScrollLeft();

          UpdateSelection(_selectionIndex);
          Game.instance.audioManager.PlayButtonPress(false);
        }
        break;
      case PlayerAction.ActionType.UI_PAGE_RIGHT:
        if (Game.instance.gameData.mew.isUnlocked.Value)
        {
          _pageIndex = 1 - _pageIndex;

          if (_selectionIndex == 1 && !(_pageIndex == 1 ? Game.instance.saveManager.HasSavedMewGame() : Game.instance.saveManager.HasSavedGame()))
          {
            _selectionIndex = 0;
          }

          ScrollRight();

          UpdateSelection(_selectionIndex);
          Game.instance.audioManager.PlayButtonPress(false);
        }
        break;
    }
  }

  /// <summary>
  /// Resets the content to x=-850, puts the page just made current at -870 and the other at 0, then
  /// tweens the content's local x to 20. `DOKill` stops a scroll in progress, so repeated presses
  /// restart from the reset position.
  /// </summary>
  void ScrollLeft()
  {
    scrollRectContentTransform.anchoredPosition = new Vector2(-850f, 0f);

    if (_pageIndex == 0)
    {
      normalRectTransform.anchoredPosition = new Vector2(-870f, 0f);
      mewRectTransform.anchoredPosition = new Vector2(0f, 0f);
    }

    if (_pageIndex == 1)
    {
      normalRectTransform.anchoredPosition = new Vector2(0f, 0f);
      mewRectTransform.anchoredPosition = new Vector2(-870f, 0f);
    }

    scrollRectContentTransform.DOKill();
    scrollRectContentTransform.DOLocalMoveX(20f, 0.25f).OnComplete(() => OnMenuChange?.Invoke());
  }

  /// <summary>
  /// Mirrors ScrollLeft: the new current page goes at +870 and the content tweens to local x -1720.
  /// </summary>
  void ScrollRight()
  {
    scrollRectContentTransform.anchoredPosition = new Vector2(-850f, 0f);

    if (_pageIndex == 0)
    {
      normalRectTransform.anchoredPosition = new Vector2(870f, 0f);
      mewRectTransform.anchoredPosition = new Vector2(0f, 0f);
    }

    if (_pageIndex == 1)
    {
      normalRectTransform.anchoredPosition = new Vector2(0f, 0f);
      mewRectTransform.anchoredPosition = new Vector2(870f, 0f);
    }

    scrollRectContentTransform.DOKill();
    scrollRectContentTransform.DOLocalMoveX(-1720f, 0.25f).OnComplete(() => OnMenuChange?.Invoke());
  }

  void LeftArrow_OnButtonPress()
  {
    Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_PAGE_LEFT });
  }

  void RightArrow_OnButtonPress()
  {
    Game.gameStream.Publish(new PlayerAction() { type = PlayerAction.ActionType.UI_PAGE_RIGHT });
  }

  /// <summary>
  /// Jumps straight to a page without a scroll. The current page sits at 0 and the other at 870.
  /// The paw and notification alpha are set at once instead of faded, and the selection is left as
  /// it is.
  /// </summary>
  public void SetPageIndex(int index)
  {
    _pageIndex = index;
    scrollRectContentTransform.anchoredPosition = new Vector2(-850f, 0f);

    if (_pageIndex == 0)
    {
      normalRectTransform.anchoredPosition = new Vector2(0f, 0f);
      mewRectTransform.anchoredPosition = new Vector2(870f, 0f);
      paw.SetAlpha(0f);
      mewGameNotifCanvasGroup.alpha = 1f;
    }

    if (_pageIndex == 1)
    {
      normalRectTransform.anchoredPosition = new Vector2(870f, 0f);
      mewRectTransform.anchoredPosition = new Vector2(0f, 0f);
      paw.SetAlpha(1f);
      mewGameNotifCanvasGroup.alpha = 0f;
    }

    UpdateMenu();
  }

  /// <summary>
  /// Only the new-game label is rebuilt here.
  /// </summary>
  void Instance_OnLanguageChanged()
  {
    var normalNewGameStr = LocalizationManager.instance.GetString(StringKey.TITLESCENE_01);
    texts[0].text = Game.instance.gameData.mew.isUnlocked.Value ? string.Format("{0} +", normalNewGameStr) : normalNewGameStr;
  }

  /// <summary>
  /// The handler must be removed, otherwise the localization singleton keeps a reference and calls
  /// into a destroyed menu.
  /// </summary>
  void OnDestroy()
  {
    LocalizationManager.instance.OnLanguageChanged -= Instance_OnLanguageChanged;
  }
}
