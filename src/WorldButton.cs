/*
 * Shows an on-screen interaction prompt that follows a world trigger and picks its sprite, cost or
 * level label and sound from the trigger kind and from whether interaction is allowed. Awake
 * caches sprites and Rewired player 0. Start subscribes to pause state, pointer events, skill
 * events and combat state, and each of these restyles or rebuilds the prompt. ShowButton stores
 * the trigger that LateUpdate re-projects every frame, so a trigger must be set through ShowButton
 * or ShowButtonAnimated before the object is active.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using Rewired;

public class WorldButton : MonoBehaviour {
    public Button button;
    public GamepadButton hint;

    /// <summary>
    /// Action name polled on the Rewired player each frame in Update.
    /// </summary>
    private const string string_Interact = "Interact";

    /// <summary>
    /// Written only by ShowButton; read by the position update and by the skill and combat
    /// subscriptions when they rebuild the prompt.
    /// </summary>
    public GameTrigger trigger { get; private set; }
    public event Action OnButtonPress;

    /// <summary>
    /// Chosen per trigger kind in ShowButton; when it stays null, PlayButtonSound plays nothing.
    /// </summary>
    private string soundId;
    [SerializeField]
    private IconText iconText;
    private Sprite goldIcon;
    [SerializeField]
    private LayoutElement layoutElement;
    private Sprite enterSprite;
    private Sprite buySprite;
    private Sprite talkSprite;
    private Sprite inspectSprite;
    private Sprite catnapSprite;
    private Sprite noKeySprite;
    private Sprite noEnterSprite;

    private RectTransform rectTransform;
    /// <summary>
    /// Target scale of the pop-in; the idle pulse then yoyos between this and 1.1 times it.
    /// </summary>
    private float desiredScale = 1f;
    [SerializeField]
    private CanvasGroup cg;

    private bool canClick;
    private Rewired.Player player;
    
    void Awake() {
        rectTransform = button.transform as RectTransform; 
        // The prompt never takes raycasts or clicks itself; it only signals the interaction.
        button.image.raycastTarget = false;
        button.interactable = false;
        goldIcon = SpriteLoader.Get("Sprites/ui", "UI_iconGold");
        enterSprite = SpriteLoader.Get("Sprites/ui", "UI_enter_button");
        buySprite = SpriteLoader.Get("Sprites/ui", "UI_buy_button");
        talkSprite = SpriteLoader.Get("Sprites/ui", "UI_talk_button");
        inspectSprite = SpriteLoader.Get("Sprites/ui", "UI_inspect_button");
        catnapSprite = SpriteLoader.Get("Sprites/ui", "UI_catnap_button");
        noKeySprite = SpriteLoader.Get("Sprites/ui", "UI_no_key_button");
        noEnterSprite = SpriteLoader.Get("Sprites/ui", "UI_enter_not_button");
        // Player 0's Interact button drives the highlight in Update.
        player = ReInput.players.GetPlayer(0);
        button.image.material = Game.instance.staticGameData.values.materials.enemyBodySpriteMaterial;
    }

    void Start() {
        // While paused, the group stops taking input and fades to 0 over 0.3 s; unpausing fades it
        // back to 1.
        Game.instance.gameData.system.IsPaused.Subscribe(v => {
            cg.interactable = !v;
            cg.blocksRaycasts = !v;
            cg.DOFade(v ? 0f : 1f, 0.3f);
        }).AddTo(this);

        button.OnPointerEnterAsObservable().Subscribe(e => {
            var color = Game.instance.staticGameData.values.tints.buttonHighlightTint;
            // Copying the current alpha means the tint changes only the RGB.
            color.a = button.image.GetAlpha();
            button.image.color = color;
        }).AddTo(this);

        button.OnPointerExitAsObservable().Subscribe(e => {
            var color = Color.black;
            color.a = button.image.GetAlpha();
            button.image.color = color;
        }).AddTo(this);

        button.OnPointerDownAsObservable().Subscribe(e => {
        }).AddTo(this);

        button.OnPointerUpAsObservable().Subscribe(e => {
                var color = Color.black;
                color.a = button.image.GetAlpha();
                button.image.color = color;
        }).AddTo(this);

        // An obtained or upgraded skill can change an altar's max-level label and upgrade cost, so
        // an active altar prompt is rebuilt, with canEnter recomputed from the trigger feature
        // flag and combat state.
        Game.gameStream
            .EventsOfType<SkillEvent>()
            .Where(e => gameObject.activeInHierarchy && trigger != null && trigger is ArcaneAltarTrigger)
            .Where(e => e.type == SkillEvent.EventType.OBTAINED || e.type == SkillEvent.EventType.UPGRADED)
            .SubscribeWithState(this, (e, wb) => {
                var canEnter = Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) && !Game.instance.gameData.player.combat.isInCombat.Value;
                wb.ShowButton(trigger, canEnter);
            }).AddTo(this);

        // Entering combat rebuilds an active prompt as blocked and hides the gamepad hint; leaving
        // combat reverses both.
        Game.instance.gameData.player.combat.isInCombat.Subscribe(v => {
            if(gameObject.activeInHierarchy) {
                ShowButton(trigger, !v);
            }
            hint.gameObject.SetActive(!v);
        }).AddTo(this);
    }

	public void ShowButtonAnimated(GameTrigger trigger, bool canEnter) {
        ShowButton(trigger, canEnter);
		gameObject.SetActive(true);
        // Stops any running hide or pulse tween so it cannot fight the new pop-in.
        rectTransform.DOKill();
		rectTransform.localScale = Vector3.zero;
        // Grows from 0 to desiredScale in 0.25 s with an OutBack overshoot, then pulses without
        // end, 1.0 to 1.1 and back every 0.5 s.
        rectTransform.DOScale(desiredScale, 0.25f).SetEase(Ease.OutBack).OnComplete(() => {
            rectTransform.localScale = Vector3.one * desiredScale;
            rectTransform.DOScale(1.1f * desiredScale, 0.5f).SetLoops(-1, LoopType.Yoyo);
        });
    }

    public void HideButtonAnimated()
    {
        // An inactive object is left alone; otherwise it shrinks to 0 in 0.25 s and is deactivated
        // when the tween completes.
        if (gameObject.activeInHierarchy)
        {
            rectTransform.DOKill();
            rectTransform.DOScale(0f, 0.25f).SetEase(Ease.InBack).OnComplete(()=>
            {
                gameObject.SetActive(false);
            });
        }
    }

	public void HideButton() {
        // Hides at once, zeroing the scale so nothing remains visible if the object is re-enabled
        // without the animation.
        rectTransform.DOKill();
        rectTransform.localScale = Vector3.zero;
		gameObject.SetActive(false);
	}

    public void ShowButton(GameTrigger trigger, bool canEnter) {
        // Each call starts from a black tint and clears sound, icon and label, so nothing from an
        // earlier trigger carries over.
        var color = Color.black;
        color.a = button.image.GetAlpha();
        button.image.color = color;

        this.trigger = trigger;
        UpdateButtonPosition();

        soundId = null;
        iconText.SetIcon(null);
        layoutElement.enabled = false;
        iconText.SetText(string.Empty);
        var chestTrigger = trigger as ChestTrigger;
        var keyFail = false;
        // Outside the KitCat and MewGameEnd scenes, a gold chest needs the GoldChest unlock;
        // without it the prompt is blocked and uses the no-key sprite.
        if(chestTrigger != null
            && Game.instance.sceneManager.currentScene.type != SceneType.KitCat
            && Game.instance.sceneManager.currentScene.type != SceneType.MewGameEnd
            && chestTrigger.type == ChestType.Gold
            && !Game.instance.IsUnlocked(Unlockables.GoldChest)) {
            canEnter = false;
            keyFail = true;
        }

        var altarTrigger = trigger as ArcaneAltarTrigger;
        if(altarTrigger != null) {
            var skill = Game.instance.skillManager.GetSkill(altarTrigger.skillId);
            // An altar whose skill is at max level shows the max label and is blocked.
            if(skill.level >= skill.data.maxLevel) {
                iconText.SetIcon(null);
                layoutElement.enabled = false;
                iconText.SetText(LocalizationManager.instance.GetString(StringKey.GNR_MAX));
                canEnter = false;
            }
        }
        var townTrigger = trigger as TownTrigger;
        var caveTrigger = trigger as CaveTrigger;
        var catnapTrigger = trigger as CatnapTrigger;
        // Trigger kinds are tested in order: message, chest, altar, town, catnap, and anything
        // else uses the enter sprite.
        if (canEnter) {
            MessageTrigger msgTrigger = trigger as MessageTrigger;
            if(msgTrigger != null) {
                if(msgTrigger.metaType == MetaType.Monument) {
                    button.image.sprite = inspectSprite;
                } else {
                    button.image.sprite = talkSprite;
                }
                soundId = SoundEffect.InteractGeneral;
            } else if (chestTrigger != null) {
                // In the KitCat scene a chest is bought, so it shows the gold icon and the chest's
                // cost.
                bool isKitCat = Game.instance.sceneManager.currentScene.type == SceneType.KitCat;
                button.image.sprite = isKitCat ? buySprite : inspectSprite;
                soundId = SoundEffect.InteractChestTrigger;
                if (isKitCat) {
                    iconText.SetIcon(goldIcon);
                    layoutElement.enabled = true;
                    iconText.SetText(Game.instance.chestManager.GetChestCost(chestTrigger.type));
                }
            } else if (altarTrigger != null) {
                button.image.sprite = buySprite;
                var skill = Game.instance.skillManager.GetSkill(altarTrigger.skillId);
                iconText.SetIcon(goldIcon);
                layoutElement.enabled = true;
                iconText.SetText(Game.instance.skillManager.GetSkillUpgradeCost(skill));
                soundId = SoundEffect.InteractGeneral;
            } else if(townTrigger != null) {
                button.image.sprite = inspectSprite;
            } else if (catnapTrigger != null) {
                button.image.sprite = catnapSprite;
                soundId = SoundEffect.InteractGeneral;
            } else {
                // Caves also show their scene level through the localized level format.
                if(caveTrigger != null) {
                    iconText.SetText(string.Format(LocalizationManager.instance.GetString(StringKey.GNR_LEVEL_FORMAT),
                        Game.instance.sceneManager.GetSceneInfo(caveTrigger.caveId).level));
                }
                button.image.sprite = enterSprite;
            }
            // An allowed prompt pivots at bottom centre so it sits above the point; a blocked one
            // is centred on it.
            rectTransform.pivot = new Vector2(0.5f, 0f);
        } else {
            button.image.sprite = keyFail ? noKeySprite : noEnterSprite;
            rectTransform.pivot = new Vector2(0.5f, 0.5f);
        }
        // The gamepad hint appears only when interaction is allowed.
        hint.gameObject.SetActive(canEnter);
    }

    public void PlayButtonSound() {
        if(!string.IsNullOrEmpty(soundId)) {
            Game.instance.audioManager.PlayEffect(soundId);
        }
    }

    void UpdateButtonPosition() {
        var pos = Game.instance.guiSystem.WorldToCanvasPoint(trigger.transform.position);
        // Lifts the prompt 0.55 canvas units above the trigger's projected position.
        pos.y += 0.55f;
        rectTransform.position = pos;
    }

    protected virtual void Update() {
        // While Interact is held the highlight tint is applied; otherwise the tint is reset to
        // opaque black every frame.
        if (player.GetButton(string_Interact)) {
            var color = Game.instance.staticGameData.values.tints.buttonHighlightTint;
            color.a = button.image.GetAlpha();
            button.image.color = color;
        } else {
            button.image.color = Color.black;
        }
    }

    /// <summary>
    /// Runs after Update, so it uses the trigger's position for the current frame.
    /// </summary>
    private void LateUpdate() {
        UpdateButtonPosition();
    }
}
