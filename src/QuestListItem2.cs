/*
 * Renders one quest on the town quest board and reports pointer activity to whatever list owns it.
 * Awake caches the paper sprites, text colours and localized labels. SetData must run before any
 * click or SetSelected call, because both read quest. Clicks on the panel or the button publish a
 * SELECT_QUEST town action, but only for unlocked, incomplete quests. Hover, press, release and
 * exit are raised as events that carry this item, so a list can track the selection.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;

public class QuestListItem2 : MonoBehaviour {
    
    /// Serialize fields

    [SerializeField] private Image panel;
    [SerializeField] private Button button;
    [SerializeField] private TextMeshProUGUI questLevelLabel;

    [SerializeField] private TextMeshProUGUI title;

    [SerializeField] private TextMeshProUGUI rewardLevelLabel;
    [SerializeField] private GameObject rewardGroup;
    [SerializeField] private GameObject goldGroup;
    [SerializeField] private GameObject expGroup;
    [SerializeField] private TextMeshProUGUI gold;
    [SerializeField] private TextMeshProUGUI exp;

    [SerializeField] private TextMeshProUGUI questLevel;
    [SerializeField] private TextMeshProUGUI questLevelLocked;

    [SerializeField] private Image underlay;
    [SerializeField] private Image overlay;
    [SerializeField] private Image notice;

    [SerializeField] private GamepadButton gamepadHint;

    /// Private variables

    private Sprite completedSprite;
    private Sprite lockedSprite;
    private Sprite availableSprite;

    private Color greenTextColor;
    private Color redTextColor;
    private Color brownTextColor;

    /// Public properties
    
    public Quest quest { get; private set; }

    /// Events
    
    public event Action<QuestListItem2> OnMouseOver;
    public event Action<QuestListItem2> OnMouseOut;
    public event Action<QuestListItem2> OnMouseDown;
    public event Action<QuestListItem2> OnMouseUp;

    /// MonoBehaviour implementation

    void Awake() {
        completedSprite = SpriteLoader.Get("Sprites/ui", "UI_questboard_paper_05");
        lockedSprite = SpriteLoader.Get("Sprites/ui", "UI_questboard_paper_04");
        availableSprite = SpriteLoader.Get("Sprites/ui", "UI_questboard_paper_03");
        
        greenTextColor = Game.instance.staticGameData.values.typography.mediumGreenTextColor;
        redTextColor = Game.instance.staticGameData.values.typography.redTextColor;
        brownTextColor = Game.instance.staticGameData.values.typography.brownTextColor;

        questLevelLabel.BindText(StringKey.QST_LEVEL_LABEL, FontType.Primary);
        rewardLevelLabel.BindText(StringKey.QST_REWARD_LABEL, FontType.Primary);
    }

    void Start() {
        // Panel clicks and button clicks are merged into one stream, so both go through the same
        // unlock and completion check.
        var click = Observable.Merge(
            panel.OnPointerClickAsObservable().AsUnitObservable(),
            button.OnClickAsObservable()
        );

        click.Subscribe(_ => {
            // Locked or completed quests swallow the click with no sound and no action.
            if (!quest.isUnlocked || quest.isComplete) return;

            Game.instance.audioManager.PlayButtonPress();

            Game.gameStream.Publish(new TownAction {
                type = TownAction.ActionType.SELECT_QUEST,
                questId = quest.questId
            }); 
        }).AddTo(this);

        panel.OnPointerEnterAsObservable().Subscribe(e => {
            if (OnMouseOver != null) {
                OnMouseOver(this);
            }
        });


        // Each press also subscribes for only the next pointer-up, which raises OnMouseUp with
        // this item passed as state, pairing each release with the press that started it.
        panel.OnPointerDownAsObservable().Subscribe(e => {
            if (OnMouseDown != null) {
                OnMouseDown(this);
            }

            // register event to check we're up
            panel.OnPointerUpAsObservable().Take(1).SubscribeWithState(this, (e2, state) => {
                if (OnMouseUp != null) {
                    OnMouseUp(state);
                }
            });
        });

        panel.OnPointerExitAsObservable().Subscribe(e => {
            if (OnMouseOut != null) {
                OnMouseOut(this);
            }
        });
    }

    /// Class methods

    public void SetData(Quest quest) {
        this.quest = quest;

        /// Reward info

        gold.text = quest.reward.gold.ToString();
        // A reward entry is hidden when its amount is zero or less, although its text is still
        // written.
        goldGroup.SetActive(quest.reward.gold > 0);

        exp.text = quest.reward.exp.ToString();
        expGroup.SetActive(quest.reward.exp > 0);
        

        /// Other info

        var level = Game.instance.gameData.player.progression.level.Value;

        // The requirement is shown red when the level prerequisite is not met; for a completed
        // quest this colour and text are replaced further down.
        questLevel.color = quest.isLevelPrereqMet ? brownTextColor : redTextColor;
        questLevel.text = quest.prereq.level.ToString();

        // Only hide when quest is complete
        rewardGroup.SetActive(!quest.isComplete);

        // Any running pulse tween is killed and the scale restored before a new one can start, so
        // a reused item does not stack tweens or keep a stale scale.
        notice.transform.DOKill(false);
        notice.transform.localScale = Vector3.one;

        
        // Clears any highlight left from earlier use of this item; this call needs quest to be set
        // already.
        SetSelected(false);

        if (quest.isComplete) {
            notice.sprite = completedSprite;
            title.text = quest.title.ToString();
            
            questLevel.color = greenTextColor;
            questLevel.text = LocalizationManager.instance.GetString(StringKey.GNR_COMPLETE);

            button.interactable = false;
        } else {
            notice.sprite = quest.isLevelPrereqMet ? availableSprite : lockedSprite;

            title.text = quest.title.ToString();
            button.interactable = true;

            if (!quest.isComplete) {
                // Pulses the notice between scale 1 and 1.05 every half second, looping until the
                // next SetData kills it.
                notice.transform.DOScale(1.05f, 0.5f).SetLoops(-1, LoopType.Yoyo);
            }
        }

        // The overlay covers locked or complete quests, which are the same cases the click handler
        // ignores.
        overlay.gameObject.SetActive(!quest.isUnlocked || quest.isComplete);
    }

    public void SetSelected(bool selected) {
        // A gold underlay marks the selected item and beige marks the rest; the gamepad hint shows
        // only on a selected quest that is unlocked and incomplete.
        underlay.color = selected ? new Color32(255, 199, 0, 255) : new Color32(235, 211, 156, 255);
        gamepadHint.gameObject.SetActive(!quest.isComplete && quest.isUnlocked && selected);
    }

    public Vector2 GetSizeDelta() {
        // TownPanel reads the y of this size delta as the item's height when it computes scroll
        // positions.
        return gameObject.GetComponent<RectTransform>().sizeDelta;
    }
}
