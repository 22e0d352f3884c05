/*
 * Turns events on the shared game stream into on-screen panels, and publishes the player's choices
 * back to the stream as events. Start instantiates each panel prefab as an inactive child and
 * subscribes once per event type. A typical flow fills a panel, pushes it, waits for UI_NEXT,
 * UI_YES or UI_NO actions, pops it, and then publishes a completion or request event. Modal panels
 * go through PushPanel and PopPanel, which share the `stack` counter that sets sorting order and
 * raises MODAL_WINDOW_OPENED/CLOSED, so each push needs exactly one matching pop. Timed panels use
 * ShowPanel, and per-flow input subscriptions stay in `subs` until a RESET event clears them.
 */
using System.Collections.Generic;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;
using System;


/// <summary>
/// `current` is assigned in Start rather than Awake, so it stays unset until this component's Start
/// has run. Every panel this class creates is parented to this object's transform, and Reset relies
/// on that when it walks the children.
/// </summary>
public class PanelSystem : MonoBehaviour
{
    // singleton instance
    public static PanelSystem current;

    // serialized fields

    [SerializeField]
    private GameObject townPanelPrefab;

    /// <summary>
    /// Each prefab field must have on its root the component its Init method fetches with
    /// GetComponent, or InstantiatePanel returns null and the Init call throws. Any panel shown
    /// through PushPanel, PopPanel or ShowPanel also needs a Canvas and a CanvasGroup on that root.
    /// </summary>
    [SerializeField]
    private GameObject messagePanelPrefab;

    [SerializeField]
    private GameObject dialogPanelPrefab;

    [SerializeField]
    private GameObject fadePanelPrefab;

    [SerializeField]
    private GameObject rewardPanelPrefab;

    [SerializeField]
    private GameObject confirmationPanelPrefab;

    [SerializeField]
    private GameObject chestPanelPrefab;

    [SerializeField]
    private GameObject itemRewardPanelPrefab;

    [SerializeField]
    private GameObject textPanelPrefab;

    [SerializeField]
    private GameObject questCompletePanelPrefab;
    
    [SerializeField]
    private GameObject galleryPanelPrefab;

    [SerializeField]
    private GameObject skillUpgradedPanelPrefab;

    [SerializeField]
    private GameObject skillAnimPanelPrefab;

    /// <summary>
    /// InitSystemPanel instantiates this prefab and expects a SystemPanel component on it.
    /// </summary>
    [SerializeField]
    private GameObject systemPanelPrefab;

    [SerializeField]
    private GameObject systemPanelMobilePrefab;

    // instance variables

    private int stack = 0;

    /// <summary>
    /// Set by InitFadePanel and shared by three flows: game over, abandoning a side quest, and a
    /// boss's death. Each flow starts with DOKill on the panel so it can take over a fade that is
    /// already running.
    /// </summary>
    private FadePanel fadePanel;

    /// <summary>
    /// Shared by the skill, chest and town flows. SetData overwrites whatever the panel last
    /// showed, so only one confirmation is meant to be open at a time.
    /// </summary>
    private ConfirmationPanel confirmationPanel;

    /// <summary>
    /// Shows quest and message blocks, and also the "not enough gold" notice in the skill and chest
    /// shops.
    /// </summary>
    private MessagePanel messagePanel;

    /// <summary>
    /// Shared by the quest dialog, the message dialog, the two shop flows and the locked gold chest
    /// notice. Most handlers read this field when their event arrives, but InitChestPanel hands its
    /// value over while it subscribes.
    /// </summary>
    private DialogPanel2 dialogPanel;

    /// <summary>
    /// Cached in Awake. Several Init methods also declare a local `stream` from Game.gameStream,
    /// which hides this field inside those methods.
    /// </summary>
    private GameStream stream;

    /// <summary>
    /// Holds the UniRx subscriptions created inside each flow, such as the input listeners. Reset
    /// calls Clear, which disposes them all and leaves the collection usable. The long-lived
    /// subscriptions made directly in the Init methods are never added here, so they survive a
    /// reset.
    /// </summary>
    private CompositeDisposable subs = new CompositeDisposable();

    /// <summary>
    /// The last sequence started by ShowPanel. A new ShowPanel call completes it early, so only one
    /// timed panel is on screen at a time.
    /// </summary>
    private Sequence nonModalPanelSeq;

    /// <summary>
    /// Holds only the game-over sequence, so a second death or a Reset can kill it. The side-quest
    /// and boss fade sequences are not stored anywhere.
    /// </summary>
    private Sequence fadePanelSeq;

    // properties

    public int StackCount
    {
        // Number of modal panels pushed and not yet popped. PopPanel lowers it as soon as the pop
        // starts, not when the fade ends. The pause handler in InitSystemPanel opens the menu only
        // when the panelSystem under guiSystem reports zero.
        get { return stack; }
    }

    /// <summary>
    /// Public and of a [Serializable] type, so Unity edits and saves it on the component.
    /// PushPanel, PopPanel, ShowPanel and the text panel read their timings from it.
    /// </summary>
    public Settings settings;

    void Awake()
    {
        // The stream is fetched here, before Start, so it is ready when the Init methods
        // subscribe. Game.gameStream must already exist when this component wakes.
        stream = Game.gameStream;
    }

	// Use this for initialization
	void Start ()
    {
        current = this;

        // The order of these calls matters in one place. InitDialogPanel and InitConfirmationPanel
        // set the shared fields that later handlers read when their events arrive.
        InitTownPanel();

        InitMessagePanel();

        InitDialogPanel();

        InitFadePanel();

        InitRewardPanel();

        InitConfirmationPanel();

        // InitDialogPanel must run before this call, because InitChestPanel passes the current
        // dialogPanel value to SubscribeWithState2 at subscription time.
        InitChestPanel();

        InitRewardEvent();

        InitTextPanel();

        InitQuestCompletePanel();

        InitGalleryPanel();

        // Creates no panel of its own. The chest purchase flow reuses the dialog, confirmation and
        // message panels created above.
        InitKitCatPanel();

        InitSkillPanel();

        InitSystemPanel();

        // Like the Init subscriptions, this one is not added to `subs`, so Reset does not dispose
        // its own trigger.
        stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(Reset);
	}

    /// <summary>
    /// Toggles the pause menu on UI_SYSTEM_PAUSE. Presses are ignored during a scene transition or
    /// while this object is inactive in the hierarchy. The shared IsSystemMenuOpened flag decides
    /// between opening and closing, and the minimap, inventory and panel-stack checks keep the menu
    /// from opening over other UI.
    /// </summary>
    void InitSystemPanel()
    {
        SystemPanel panel = InstantiatePanel<SystemPanel>(systemPanelPrefab);

        // Clears the flag at startup so that the first pause press takes the open branch.
        Game.instance.gameData.system.IsSystemMenuOpened = false;

        stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_SYSTEM_PAUSE
                                                       && !Game.instance.sceneManager.IsInTransition
                                                       && gameObject.activeInHierarchy)
                                           .Subscribe(e =>
        {
            if (Game.instance.gameData.system.IsSystemMenuOpened)
            {
                // When canClose is false, the press is passed to panel.Close and the flag stays
                // set, so the menu counts as open until a later press finds canClose true.
                if (panel.canClose)
                {
                    // hide
                    panel.Hide();

                    // A zero transition pops at once. If the stack falls to zero,
                    // MODAL_WINDOW_CLOSED is published synchronously here, before the flag is
                    // cleared and before CLOSED_SYSTEM_MENU goes out.
                    PopPanel(panel.gameObject, 0f);

                    Game.instance.gameData.system.IsSystemMenuOpened = false;

                    Game.instance.DisableCursor();

                    stream.Publish(new PlayerEvent
                    {
                        type = PlayerEvent.EventType.CLOSED_SYSTEM_MENU
                    });

                    Game.instance.audioManager.PlayButtonPress();
                }
                else
                {
                    panel.Close();
                }
            }
            else
            {
                // Opening needs the minimap and the inventory to be fully closed and not in
                // transit, and no modal panel pushed. That last check stops the pause menu from
                // opening on top of a dialog or confirmation.
                bool pausingAllowed = !Game.instance.gameData.system.IsMinimapOpened
                                      && !Game.instance.gameData.system.IsMinimapOpening
                                      && !Game.instance.gameData.system.IsMinimapClosing
                                      && !Game.instance.gameData.system.IsInventoryOpened
                                      && !Game.instance.gameData.system.IsInventoryOpening
                                      && !Game.instance.gameData.system.IsInventoryClosing
                                      && Game.instance.guiSystem.panelSystem.StackCount == 0;

                if (pausingAllowed)
                {
                    // show
                    Game.instance.gameData.system.IsSystemMenuOpened = true;

                    panel.Show();

                    // Pushed with zero transition, so the menu is opaque and interactable at once.
                    // From an empty stack its canvas sortingOrder is 1 * 10 = 10.
                    PushPanel(panel.gameObject, 0f);

                    Game.instance.EnableCursor();

                    stream.Publish(new PlayerEvent
                    {
                        type = PlayerEvent.EventType.OPENED_SYSTEM_MENU
                    });

                    Game.instance.audioManager.PlayButtonPress();
                }
            }
        });
    }

    /// <summary>
    /// Drives the skill shop. A VIEW action shows a dialog spoken by "mage", then checks gold and
    /// either asks for confirmation or shows "not enough gold". An UPGRADED event plays the
    /// animation panel and then the upgraded panel. The panel for each step is pushed only after
    /// the previous one has started its pop.
    /// </summary>
    private void InitSkillPanel()
    {
        SkillUpgradedPanel upgradedPanel = InstantiatePanel<SkillUpgradedPanel>(skillUpgradedPanelPrefab);
        SkillAnimPanel animPanel = InstantiatePanel<SkillAnimPanel>(skillAnimPanelPrefab);

        // These are filtered views of the stream. Each Subscribe makes a new, independent
        // subscription, so one observable can serve many flows.
        IObservable<PlayerAction> next = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT);
        IObservable<PlayerAction> yes = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_YES);
        IObservable<PlayerAction> no = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NO);

        stream.EventsOfType<SkillAction>().Where(a => a.type == SkillAction.ActionType.VIEW).Subscribe(a =>
        {
            // get upgrade cost
            int cost = Game.instance.skillManager.GetSkillUpgradeCost(a.skill);

            // present the dialog
            DialogBlock block;

            // The upgrade cost is computed once when VIEW arrives. That same value appears in the
            // offer text and is later compared with gold.
            if (!a.skill.isLearned)
            {
                // new skill
                LocalizedString[] lines = new LocalizedString[a.skill.data.intro.lines.Length + 1];
                // The array has one more slot than the intro. For example, three intro lines are
                // copied to indices 0 to 2, and the formatted offer below fills index 3.
                a.skill.data.intro.lines.CopyTo(lines, 0);
                // Formatted with the skill name and the cost. Placeholder order comes from the
                // localized format string.
                lines[a.skill.data.intro.lines.Length] =
                    new LocalizedString(string.Format(LocalizationManager.instance.GetString(StringKey.SHOP_LEARN_SKILL_FORMAT), a.skill.data.name, cost));

                block = new DialogBlock
                {
                    speakers = new DialogBlock.Speaker[]
                    {
                        new DialogBlock.Speaker
                        {
                            name = "mage",
                            side = DialogBlock.Speaker.Side.Right,
                            lines = lines
                        }
                    }
                };
            }
            else
            {
                // existing skill
                string text = string.Format(LocalizationManager.instance.GetString(StringKey.SHOP_UPGRADE_SKILL_FORMAT), a.skill.data.name, cost);

                // A skill that is already learned skips the intro and gets a single offer line.
                block = new DialogBlock
                {
                    speakers = new DialogBlock.Speaker[]
                    {
                        new DialogBlock.Speaker
                        {
                            name = "mage",
                            side = DialogBlock.Speaker.Side.Right,
                            lines = new LocalizedString[]
                            {
                                new LocalizedString(text)
                            }
                        }
                    }
                };
            }

            // Data is set before the push, so the panel is filled when it starts fading in.
            dialogPanel.SetData(block);

            PushPanel(dialogPanel.gameObject);

            // Input is only listened for once Show's callback fires, so UI_NEXT presses made
            // during the show animation are ignored.
            dialogPanel.Show(() =>
            {
                // TakeWhile checks HasEnded before each Next. Presses advance the dialog while it
                // has not ended, and the first press after it has ended completes the stream and
                // runs the close branch.
                next.TakeWhile(a2 => !dialogPanel.HasEnded())
                    .Subscribe(a2 => dialogPanel.Next(), () =>
                    {
                        dialogPanel.Hide();

                        // The gold check waits until the dialog's fade-out finishes, so it reads
                        // gold as it stands at that moment, not when VIEW arrived.
                        PopPanel(dialogPanel.gameObject, () =>
                        {
                            // Equal amounts count as enough. With 100 gold and a cost of 100, the
                            // confirmation is shown.
                            var hasEnoughGold = Game.instance.gameData.player.currency.gold.Value >= cost;

                            if (hasEnoughGold)
                            {
                                // show confirmation panel
                                confirmationPanel.SetData
                                (
                                    a.skill.isLearned
                                        ? LocalizationManager.instance.GetString(StringKey.SHOP_UPGRADE_SKILL_CONFIRMATION)
                                        : LocalizationManager.instance.GetString(StringKey.SHOP_LEARN_SKILL_CONFIRMATION),
                                    string.Format(LocalizationManager.instance.GetString(StringKey.SHOP_COST_CONFIRMATION_FORMAT), cost),
                                    ConfirmationPanel.Buttons.YES_NO
                                );

                                // show it
                                PushPanel(confirmationPanel.gameObject, null, true);

                                // InitConfirmationPanel responds to this event by enabling the
                                // cursor. Each branch below publishes the matching CLOSED event,
                                // which disables it again.
                                stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED });

                                // Take(1) with TakeUntil(no) here, and the mirror image below, let
                                // exactly one of yes or no act: the first to arrive ends both
                                // listeners. Both listeners are in `subs`, so a Reset drops a
                                // confirmation that is still waiting.
                                yes.Take(1)
                                    .TakeUntil(no)
                                    .Subscribe(y =>
                                    {
                                        // close the confirmation panel
                                        PopPanel(confirmationPanel.gameObject);

                                        stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                                        // This panel only publishes the request. Nothing in this
                                        // class changes the player's gold.
                                        stream.Publish(new SkillAction
                                        {
                                            type = SkillAction.ActionType.CONFIRM_UPGRADE,
                                            skill = a.skill
                                        });

                                        Game.instance.audioManager.PlayButtonPress(true);
                                    }).AddTo(subs);

                                no.Take(1)
                                    .TakeUntil(yes)
                                    .Subscribe(n =>
                                    {
                                        // close the confirmation panel
                                        PopPanel(confirmationPanel.gameObject);

                                        stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                                        Game.instance.audioManager.PlayButtonPress(false);
                                    }).AddTo(subs);
                            }
                            else
                            {
                                // show not enough gold
                                messagePanel.SetString
                                (
                                    LocalizationManager.instance.GetString(StringKey.SHOP_NOT_ENOUGH_GOLD)
                                );

                                // The notice is pushed before Show is called, so it already counts
                                // on the stack and its sortingOrder is set before it appears.
                                PushPanel(messagePanel.gameObject);

                                messagePanel.Show();

                                // One UI_NEXT closes the notice. The pop waits for
                                // messagePanel.Hide's callback.
                                next.Take(1)
                                    .Subscribe(n =>
                                    {
                                        messagePanel.Hide(() =>
                                        {
                                            PopPanel(messagePanel.gameObject);
                                        });
                                    }).AddTo(subs);
                            }
                        });
                    }).AddTo(subs);
            });
        });

        // show skill upgraded panel
        stream.EventsOfType<SkillEvent>().Where(e => e.type == SkillEvent.EventType.UPGRADED).Subscribe(e =>
        {
            // Runs two modal panels back to back. The animation panel pops while the upgraded
            // panel pushes, and because PopPanel lowers the stack at once, a push from an empty
            // stack publishes MODAL_WINDOW_OPENED again.
            animPanel.SetData(e.skill);

            PushPanel(animPanel.gameObject, () =>
            {
                // The upgrade animation starts only after the animation panel has fully faded in.
                animPanel.ShowUpgradeAnimation(() =>
                {
                    PopPanel(animPanel.gameObject, () =>
                    {
                        // Resets the animation panel only after its fade-out, so it is not reset
                        // while still visible.
                        animPanel.Reset();
                    });

                    upgradedPanel.SetData(e.skill);

                    // The listener for UI_NEXT starts after the upgraded panel's fade-in, so
                    // earlier presses do not dismiss it.
                    PushPanel(upgradedPanel.gameObject, () =>
                    {
                        next.Take(1).Subscribe(_ =>
                        {
                            // Level 1 means the skill was just learned. That case pops at once and
                            // opens the inventory on the skill tab; a higher level fades the panel
                            // out and plays the message-hidden sound.
                            if (e.skill.level == 1)
                            {
                                PopPanel(upgradedPanel.gameObject, 0f);

                                Game.gameStream.Publish(new InventoryAction
                                {
                                    type = InventoryAction.ActionType.TOGGLE,
                                    tab = InventoryWindow.TabType.Skill
                                });
                            }
                            else
                            {
                                PopPanel(upgradedPanel.gameObject);

                                Game.instance.audioManager.PlayEffect(SoundEffect.MessageHidden);
                            }
                        }).AddTo(subs);
                    });
                });
            });
        });
    }

    /// <summary>
    /// Drives chest purchases. The flow has the same shape as the skill shop: a "kitcat" dialog
    /// with the price, a gold check after the dialog closes, then a confirmation or a "not enough
    /// gold" notice. A confirmed purchase publishes CONFIRM_PURCHASE with the original trigger.
    /// </summary>
    private void InitKitCatPanel()
    {
        IObservable<PlayerAction> next = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT);
        IObservable<PlayerAction> yes = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_YES);
        IObservable<PlayerAction> no = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NO);

        stream.EventsOfType<ChestAction>().Where(a => a.type == ChestAction.ActionType.PURCHASE).Subscribe(a =>
        {
            // Keeps the reactive property, not its value. The comparison below reads gold.Value
            // only after the dialog has closed.
            IntReactiveProperty gold = Game.instance.gameData.player.currency.gold;
            // The price depends only on the trigger's chest type.
            int cost = Game.instance.chestManager.GetChestCost(a.trigger.type);

            string value = string.Format(LocalizationManager.instance.GetString(StringKey.SHOP_OPEN_CHEST_FORMAT), cost);

            DialogBlock block = new DialogBlock
            {
                speakers = new DialogBlock.Speaker[]
                {
                    new DialogBlock.Speaker
                    {
                        name = "kitcat",
                        side = DialogBlock.Speaker.Side.Right,
                        lines = new LocalizedString[]
                        {
                            new LocalizedString(value)
                        }
                    }
                }
            };

            dialogPanel.SetData(block);

            PushPanel(dialogPanel.gameObject);

            dialogPanel.Show(() =>
            {
                // Each UI_NEXT advances the dialog until HasEnded is true. The next press then
                // completes the stream, which hides and pops the dialog.
                next.TakeWhile(a2 => !dialogPanel.HasEnded())
                    .Subscribe(a2 => dialogPanel.Next(), () =>
                    {
                        dialogPanel.Hide();
                        PopPanel(dialogPanel.gameObject, () =>
                        {
                            var hasEnoughGold = gold.Value >= cost;

                            if (hasEnoughGold)
                            {
                                // show confirmation panel
                                confirmationPanel.SetData
                                (
                                    LocalizationManager.instance.GetString(StringKey.SHOP_BUY_CHEST_CONFIRMATION),
                                    string.Format(LocalizationManager.instance.GetString(StringKey.SHOP_COST_CONFIRMATION_FORMAT), cost),
                                    ConfirmationPanel.Buttons.YES_NO
                                );

                                // show it
                                PushPanel(confirmationPanel.gameObject, null, true);

                                // Paired with one CONFIRMATION_WINDOW_CLOSED from whichever of the
                                // yes or no branches runs. Together they drive the cursor in
                                // InitConfirmationPanel.
                                stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED });

                                yes.Take(1)
                                    .TakeUntil(no)
                                    .Subscribe(y =>
                                    {
                                        // close the confirmation panel
                                        PopPanel(confirmationPanel.gameObject);

                                        stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                                        // The trigger from the PURCHASE action is passed back
                                        // unchanged, so the listener can tell which chest was
                                        // bought.
                                        stream.Publish(new ChestAction
                                        {
                                            type = ChestAction.ActionType.CONFIRM_PURCHASE,
                                            trigger = a.trigger
                                        });

                                        Game.instance.audioManager.PlayButtonPress(true);
                                    }).AddTo(subs);

                                no.Take(1)
                                    .TakeUntil(yes)
                                    .Subscribe(n =>
                                    {
                                        // close the confirmation panel
                                        PopPanel(confirmationPanel.gameObject);

                                        stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                                        Game.instance.audioManager.PlayButtonPress(false);
                                    }).AddTo(subs);
                            }
                            else
                            {
                                // show not enough gold
                                messagePanel.SetString
                                (
                                    LocalizationManager.instance.GetString(StringKey.SHOP_NOT_ENOUGH_GOLD)
                                );

                                // Pushed, shown, then closed by one UI_NEXT. This matches the
                                // notice in the skill shop.
                                PushPanel(messagePanel.gameObject);

                                messagePanel.Show();

                                next.Take(1)
                                    .Subscribe(n =>
                                    {
                                        messagePanel.Hide(() =>
                                        {
                                            PopPanel(messagePanel.gameObject);
                                        });
                                    }).AddTo(subs);
                            }
                        });
                    }).AddTo(subs);
            });
        });
    }

    /// <summary>
    /// Steps through gallery pictures for quest blocks and for message blocks. Both handlers share
    /// one GalleryPanel. Each event keeps its own `index` in a closure, and the completion event is
    /// published only after the panel has faded out.
    /// </summary>
    private void InitGalleryPanel()
    {
        var panel = InstantiatePanel<GalleryPanel>(galleryPanelPrefab);

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.SHOW_GALLERY).Subscribe(e =>
        {
            // The block must be a GalleryBlock with at least one picture, because picture 0 is
            // read before any input.
            var block = e.block as GalleryBlock;
            var index = 0;

            PushPanel(panel.gameObject);

            panel.SetData(block.pictures[index].GetImage(), block.pictures[index].GetCaption());

            panel.Show(() =>
            {
                // TakeWhile is checked before the increment, so N pictures take N presses. With 3
                // pictures, presses one and two show indices 1 and 2, and press three finds 2 < 2
                // false and completes. With a single picture, the first press completes.
                stream.EventsOfType<PlayerAction>()
                .Where(a => a.type == PlayerAction.ActionType.UI_NEXT)
                .TakeWhile(_ => index < block.pictures.Length - 1)
                .SubscribeWithState(block, (a, blk) =>
                {
                    index++;
                    panel.SetData(block.pictures[index].GetImage(), block.pictures[index].GetCaption());
                }, (blk) =>
                {
                    // GALLERY_BLOCK_COMPLETE waits for the pop's fade-out, so the quest only moves
                    // on once the panel is gone.
                    PopPanel(panel.gameObject, () =>
                    {
                        stream.Publish(new QuestEvent
                        {
                            type = QuestEvent.EventType.GALLERY_BLOCK_COMPLETE,
                            block = blk,
                            questId = e.questId
                        });
                    });

                    panel.Hide();
                })
                .AddTo(subs);
            });
        });

        stream.EventsOfType<MessageEvent>().Where(e => e.type == MessageEvent.EventType.SHOW_GALLERY).Subscribe(e =>
        {
            var block = e.block as GalleryBlock;
            var index = 0;

            PushPanel(panel.gameObject);

            // Message gallery blocks expose image and caption as fields, while quest gallery
            // blocks use GetImage and GetCaption. The stepping rule is the same.
            panel.SetData(block.pictures[index].image, block.pictures[index].caption.ToString());

            panel.Show(() =>
            {
                stream.EventsOfType<PlayerAction>()
                .Where(a => a.type == PlayerAction.ActionType.UI_NEXT)
                .TakeWhile(_ => index < block.pictures.Length - 1)
                .Subscribe(a =>
                {
                    index++;
                    panel.SetData(block.pictures[index].image, block.pictures[index].caption.ToString());
                }, () =>
                {
                    PopPanel(panel.gameObject, () =>
                    {
                        // Publishes the original e.block, not a cast copy, after the fade-out
                        // finishes.
                        stream.Publish(new MessageEvent
                        {
                            type = MessageEvent.EventType.GALLERY_COMPLETED,
                            block = e.block
                        });
                    });

                    panel.Hide();
                })
                .AddTo(subs);
            });
        });
    }

    /// <summary>
    /// Shows the reward summary as a timed, non-modal panel, so the stack is not touched. It fades
    /// in, plays its animation, stays for 3 seconds and fades out. With the default 0.5-second fade
    /// that is 4 seconds in all.
    /// </summary>
    private void InitQuestCompletePanel()
    {
        var panel = InstantiatePanel<QuestCompletePanel>(questCompletePanelPrefab);

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.QUEST_COMPLETE).Subscribe(e =>
        {
            // The quest is looked up by the event's questId, and its reward exp and gold fill the
            // panel.
            var quest = Game.instance.questManager.GetQuest(e.questId);

            panel.SetData(quest.reward.exp, quest.reward.gold);

            ShowPanel(panel.gameObject, 3f,
                () =>
                {
                    panel.PlayAnimation(null);
                },
                () =>
                {
                    // QUEST_COMPLETE_ANIM_END is published from the onHidden callback, after the
                    // fade-out. It also fires early if a later ShowPanel call completes this
                    // sequence.
                    stream.Publish(new QuestEvent
                    {
                        type = QuestEvent.EventType.QUEST_COMPLETE_ANIM_END,
                        questId = e.questId
                    });
                }
            );
        });

        // Uses the same panel and timing for rewards taken in the other game mode. No end event is
        // published.
        stream.EventsOfType<MewGameEvent>().Where(e => e.type == MewGameEvent.EventType.RewardTaken).Subscribe(e =>
        {
            panel.SetData(e.exp, e.gold);

            ShowPanel(panel.gameObject, 3f,
                () =>
                {
                    panel.PlayAnimation(null);
                },
                () =>
                {
                    
                }
            );
        });
    }

    /// <summary>
    /// Shows title text as timed, non-modal panels. Quest SHOW_TEXT events and entering some scene
    /// types both trigger it. Leaving a scene hides the panel at once.
    /// </summary>
    private void InitTextPanel()
    {
        var panel = InstantiatePanel<TextPanel>(textPanelPrefab);

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.SHOW_TEXT).Subscribe(e =>
        {
            // The block must be a TextBlock. Both text and subtext are read unconditionally.
            var block = e.block as TextBlock;

            panel.SetData(block.text.ToString(), block.subtext.ToString());

            // The callback is passed as onShown, so TEXT_SHOWN is published once the fade-in
            // finishes. The quest does not wait for the hold or the fade-out.
            ShowPanel(panel.gameObject, settings.textPanelDelay, () =>
            {
                stream.Publish(new QuestEvent
                {
                    type = QuestEvent.EventType.TEXT_SHOWN,
                    block = block
                });
            });
        });

        stream.EventsOfType<SceneEvent>().Where(e => e.type == SceneEvent.EventType.Entered).Subscribe(e =>
        {
            var scene = Game.instance.sceneManager.currentScene;

            // Only Cave, Dungeon, IceCave, KitCat and Temple scenes get a title. Any other scene
            // type falls through and shows nothing.
            switch (scene.type)
            {
                case SceneType.Cave:
                case SceneType.Dungeon:
                case SceneType.IceCave:
                    // The title is the scene's filename used as a localization key. The subtext
                    // key depends on the group of scene types.
                    panel.SetData(LocalizationManager.instance.GetString(scene.filename),
                                  LocalizationManager.instance.GetString(StringKey.SCN_CAVE_SUBTEXT));

                    ShowPanel(panel.gameObject, settings.textPanelDelay);
                    break;

                case SceneType.KitCat:
                    panel.SetData(LocalizationManager.instance.GetString(scene.filename),
                                  LocalizationManager.instance.GetString(StringKey.SCN_KITCAT_SUBTEXT));

                    ShowPanel(panel.gameObject, settings.textPanelDelay);
                    break;

                case SceneType.Temple:
                    panel.SetData(LocalizationManager.instance.GetString(scene.filename),
                                  LocalizationManager.instance.GetString(StringKey.SCN_TEMPLE_SUBTEXT));

                    ShowPanel(panel.gameObject, settings.textPanelDelay);
                    break;
            }
        });

        stream.EventsOfType<SceneEvent>().Where(e => e.type == SceneEvent.EventType.Exited).Subscribe(e =>
        {
            // Deactivates the panel immediately. The ShowPanel sequence that may still be running
            // is not stopped here, so its callbacks still fire later.
            panel.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// Chest rewards and given items both run through ShowItemReward with one shared panel,
    /// starting at index 0. Only GIVE_ITEMS plays the item chime first.
    /// </summary>
    private void InitRewardEvent()
    {
        var itemRewardPanel = InstantiatePanel<ItemRewardPanel>(itemRewardPanelPrefab);

        // chest reward event
        stream.EventsOfType<RewardEvent>().Where(e => e.type == RewardEvent.EventType.CHEST).Subscribe(e =>
        {
            ShowItemReward(itemRewardPanel, e.equipments, 0);
        });

        // give items event
        stream.EventsOfType<RewardEvent>().Where(e => e.type == RewardEvent.EventType.GIVE_ITEMS).Subscribe(e =>
        {
            Game.instance.audioManager.PlayChime("chime_item_get");
            ShowItemReward(itemRewardPanel, e.equipments, 0);
        });
    }

    /// <summary>
    /// Shows a list of items one per UI_NEXT, recursing with index + 1. Index 0 pushes the panel.
    /// Later indices only swap the data on the panel already shown. When index equals the count,
    /// GAVE_ITEMS is published and the panel is popped. Two items take two presses: the first shows
    /// item 1, and the second reaches index 2 and closes. The list must hold at least one item.
    /// </summary>
    void ShowItemReward(ItemRewardPanel itemRewardPanel, List<Equipment> equips, int index)
    {
        IObservable<PlayerAction> next = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT);

        if (index == 0)
        {
            var equip = equips[index];

            itemRewardPanel.SetData(equip);

            // The first UI_NEXT listener starts only after the fade-in, so a press made while the
            // panel appears does not skip the first item.
            PushPanel(itemRewardPanel.gameObject, () =>
            {
                next.Take(1).Subscribe(n =>
                {
                    ShowItemReward(itemRewardPanel, equips, index + 1);
                }).AddTo(subs);
            });
        }
        else
        {
            if (index == equips.Count)
            {
                // GAVE_ITEMS is published before the pop starts, carrying the same list that was
                // shown.
                Game.gameStream.Publish(new RewardEvent
                {
                    type = RewardEvent.EventType.GAVE_ITEMS,
                    equipments = equips
                });

                PopPanel(itemRewardPanel.gameObject);

                Game.instance.audioManager.PlayEffect(SoundEffect.MessageHidden);
            }
            else
            {
                var equip = equips[index];

                itemRewardPanel.SetData(equip);

                next.Take(1).Subscribe(n =>
                {
                    ShowItemReward(itemRewardPanel, equips, index + 1);
                }).AddTo(subs);
            }
        }
    }

    /// <summary>
    /// Runs the chest opening animation. The appear animation starts after the push's fade-in. A
    /// UI_NEXT or UI_SQUARE press plays the open animation, but only once the panel's appeared
    /// event has set chestAppeared. The opened event pops the panel and publishes ANIM_END, which
    /// ends the input listener.
    /// </summary>
    private void InitChestPanel()
    {
        var panel = Instantiate(chestPanelPrefab);
        panel.transform.SetParent(transform, false);
        panel.SetActive(false);

        var chestPanel = panel.GetComponent<ChestPanel>();

        var stream = Game.gameStream;

        // Square counts as well as next. This combined stream also advances the gold chest dialog
        // below.
        var next = stream.EventsOfType<PlayerAction>().Where(pa => pa.type == PlayerAction.ActionType.UI_NEXT
                                                              || pa.type == PlayerAction.ActionType.UI_SQUARE);

        // Captured by the event handlers, so open presses are ignored until the appear animation
        // reports that it has finished.
        bool chestAppeared = false;

        chestPanel.onAppearedEvent += () =>
        {
            chestAppeared = true;
        };

        // The pop here, not the input handler, closes the panel. ANIM_END is published before
        // Reset so that the TakeUntil below ends first.
        chestPanel.onOpenedEvent += () =>
        {
            PopPanel(panel);

            stream.Publish(new ChestEvent { type = ChestEvent.EventType.ANIM_END });

            chestPanel.Reset();

            chestAppeared = false;
        };

        var open = stream.EventsOfType<ChestEvent>().Where(e => e.type == ChestEvent.EventType.OPEN);

        open.Subscribe(e =>
        {
            // Only the first equipment of the event is shown, so the list must not be empty.
            chestPanel.SetData(e.equipments[0], e.trigger.type);

            PushPanel(panel, () =>
            {
                chestPanel.ShowAppearAnimation();

                // Presses are listened for until ANIM_END. A press before the chest has appeared
                // does nothing and does not end the listener.
                next.TakeUntil(stream.EventsOfType<ChestEvent>().Where(e2 => e2.type == ChestEvent.EventType.ANIM_END))
                    .Subscribe(e2 =>
                    {
                        if (chestAppeared)
                        {
                            chestPanel.ShowOpenAnimation();
                        }
                    }).AddTo(subs);
            }, false);
        });

        // Built once and reused. Each locked gold chest event overwrites the single line before
        // SetData.
        var dialogBlock = new DialogBlock
        {
            speakers = new DialogBlock.Speaker[]
            {
                new DialogBlock.Speaker
                {
                    name = "spirit",
                    side = DialogBlock.Speaker.Side.Right,
                    lines = new LocalizedString[1]
                }
            }
        };

        // dialogPanel and dialogBlock are captured as state when this subscription is made, not
        // when the event arrives.
        stream.EventsOfType<ChestEvent>()
              .Where(e => e.type == ChestEvent.EventType.GOLD_CHEST_NOT_UNLOCKED)
              .SubscribeWithState2(dialogPanel, dialogBlock, (e, pnl, blk) =>
        {
            // show dialog
            blk.speakers[0].lines[0] = new LocalizedString(LocalizationManager.instance.GetString(StringKey.QST_GOLD_CHEST_NOT_UNLOCKED));
            pnl.SetData(blk);

            PushPanel(pnl.gameObject);

            pnl.Show(() =>
            {
                next.TakeWhile(a2 => !pnl.HasEnded()).Subscribe(a2 => pnl.Next(), () =>
                {
                    // Hidden and popped with no completion event, because nothing waits on this
                    // notice.
                    pnl.Hide(null);
                    PopPanel(pnl.gameObject);
                }).AddTo(subs);
            });
        });
    }

    /// <summary>
    /// Creates the shared confirmation panel and ties the cursor to it. Every flow that pushes a
    /// confirmation publishes OPENED, and each of its yes and no branches publishes CLOSED.
    /// </summary>
    void InitConfirmationPanel()
    {
        confirmationPanel = InstantiatePanel<ConfirmationPanel>(confirmationPanelPrefab);

                    stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED)
            .Subscribe(e =>
            {
                Game.instance.EnableCursor();
            });
            
            stream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED)
            .Subscribe(e =>
            {
                Game.instance.DisableCursor();
            });
        
    }

    /// <summary>
    /// Runs the town screen. ENTER pushes the town panel, shows the cursor and shifts the camera
    /// left. During the visit, listeners for closing, selecting a quest and abandoning a quest stay
    /// active until an EXIT action arrives. EXIT hides the cursor and moves the camera back.
    /// </summary>
    void InitTownPanel()
    {
        var tp = Instantiate(townPanelPrefab);
        tp.transform.SetParent(gameObject.transform, false);
        tp.SetActive(false);

        var townPanel = tp.GetComponent<TownPanel>();

        var stream = Game.gameStream;

        var townExit = stream.EventsOfType<TownAction>().Where(a => a.type == TownAction.ActionType.EXIT);
        var townEnter = stream.EventsOfType<TownAction>().Where(a => a.type == TownAction.ActionType.ENTER);
        var uiClose = stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_CLOSE);

        townEnter.Subscribe(e =>
        {
            Game.instance.audioManager.PlayEffect(SoundEffect.WoodShake);

            // The town is looked up by the action's townId. The EXIT actions published below reuse
            // that town's id.
            var town = Game.instance.townManager.GetTown(e.townId);

            townPanel.SetData(town);

            PushPanel(townPanel.gameObject);

            // Only the x of OverallOffset changes on entering or leaving. The y is read and kept.
            Game.instance.EnableCursor();

            // slide camera to the left
            ProCamera2D.Instance.OverallOffset = new Vector2(-1.5f, ProCamera2D.Instance.OverallOffset.y);

            // exit town when escape is pressed
            uiClose.Take(1).TakeUntil(townExit).Subscribe(a =>
            {
                // Pops the town panel and then publishes EXIT. EXIT ends this visit's quest
                // listeners and triggers the camera reset below.
                PopPanel(townPanel.gameObject);
                
                stream.Publish(new TownAction
                {
                    type = TownAction.ActionType.EXIT,
                    townId = town.townId
                });

                Game.instance.audioManager.PlayButtonPress();
            });

            // listen to quest selection
            stream.EventsOfType<TownAction>()
                  .Where(ta => ta.type == TownAction.ActionType.SELECT_QUEST)
                  .TakeUntil(townExit)
                  .Subscribe(ta =>
                  {
                      // show confirmation panel
                      confirmationPanel.SetData
                      (
                          LocalizationManager.instance.GetString(StringKey.QST_ACCEPT_QUEST_CONFIRMATION),
                          LocalizationManager.instance.GetString(StringKey.QST_SIDE_QUEST_WARNING),
                          ConfirmationPanel.Buttons.YES_NO
                      );

                      // show it
                      PushPanel(confirmationPanel.gameObject, null, true);

                      // Each selection builds its own yes and no streams. The first of the two to
                      // arrive ends both.
                      stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED });

                      // start the quest when yes is pressed
                      var yes = stream.EventsOfType<PlayerAction>().Where(pa => pa.type == PlayerAction.ActionType.UI_YES);

                      var no = stream.EventsOfType<PlayerAction>().Where(pa => pa.type == PlayerAction.ActionType.UI_NO);

                      // A confirmed selection pops both the confirmation and the town panel, so
                      // the stack drops by two. START_QUEST is published before EXIT.
                      yes.Take(1)
                         .TakeUntil(no)
                         .Subscribe(_ =>
                         {
                             // close the confirmation panel
                             PopPanel(confirmationPanel.gameObject);

                             stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                             // close the town panel
                             PopPanel(townPanel.gameObject);
                             
                             stream.Publish(new TownAction
                             {
                                 type = TownAction.ActionType.START_QUEST,
                                 questId = ta.questId
                             });

                             stream.Publish(new TownAction
                             {
                                 type = TownAction.ActionType.EXIT,
                                 townId = town.townId
                             });

                             Game.instance.audioManager.PlayButtonPress(true);

                         }).AddTo(subs);

                      // close confirmation panel when no is pressed
                      no.Take(1).TakeUntil(yes).Subscribe(_ =>
                      {
                          // close the confirmation panel
                          PopPanel(confirmationPanel.gameObject);

                          stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                          Game.instance.audioManager.PlayButtonPress(false);

                      }).AddTo(subs);
                  });

            // Same confirmation pattern as quest selection. CONFIRM_ABANDON_QUEST is also what
            // starts the side-quest fade in InitFadePanel.
            stream.EventsOfType<TownAction>()
                  .Where(ta => ta.type == TownAction.ActionType.ABANDON_QUEST)
                  .TakeUntil(townExit)
                  .Subscribe(ta =>
                  {
                      // show confirmation panel
                      confirmationPanel.SetData
                      (
                          LocalizationManager.instance.GetString(StringKey.QST_ABANDON_QUEST),
                          LocalizationManager.instance.GetString(StringKey.GNR_CONFIRMATION),
                          ConfirmationPanel.Buttons.YES_NO
                      );

                      // show it
                      PushPanel(confirmationPanel.gameObject, null, true);

                      stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_OPENED });

                      // abandon the quest when yes is pressed
                      var yes = stream.EventsOfType<PlayerAction>().Where(pa => pa.type == PlayerAction.ActionType.UI_YES);

                      var no = stream.EventsOfType<PlayerAction>().Where(pa => pa.type == PlayerAction.ActionType.UI_NO);

                      yes.Take(1)
                         .TakeUntil(no)
                         .Subscribe(_ =>
                         {
                             // close the confirmation panel
                             PopPanel(confirmationPanel.gameObject);

                             stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                             // close the town panel
                             PopPanel(townPanel.gameObject);

                             stream.Publish(new TownAction
                             {
                                 type = TownAction.ActionType.CONFIRM_ABANDON_QUEST,
                                 questId = ta.questId
                             });

                             stream.Publish(new TownAction
                             {
                                 type = TownAction.ActionType.EXIT,
                                 townId = town.townId
                             });

                             Game.instance.audioManager.PlayButtonPress(true);

                         }).AddTo(subs);

                      // close confirmation panel when no is pressed
                      no.Take(1).TakeUntil(yes).Subscribe(_ =>
                      {
                          // close the confirmation panel
                          PopPanel(confirmationPanel.gameObject);

                          stream.Publish(new SystemEvent { type = SystemEvent.EventType.CONFIRMATION_WINDOW_CLOSED });

                          Game.instance.audioManager.PlayButtonPress(false);

                      }).AddTo(subs);
                  });
        });

        // move the camera back when the exit town event goes through
        townExit.Subscribe(e =>
        {
            // Runs for every EXIT action, including the ones this class publishes, so the cursor
            // and camera always go back together.
            Game.instance.DisableCursor();

            // slide camera back
            ProCamera2D.Instance.OverallOffset = new Vector2(0f, ProCamera2D.Instance.OverallOffset.y);
        });
    }

    /// <summary>
    /// Shows paged message blocks for quests and for message events. Each UI_NEXT calls Next until
    /// HasEnded, and the next press closes the panel. The pop starts first, and the completion
    /// event waits for messagePanel.Hide's callback.
    /// </summary>
    private void InitMessagePanel()
    {
        messagePanel = InstantiatePanel<MessagePanel>(messagePanelPrefab);

        var stream = Game.gameStream;

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.SHOW_MESSAGE).Subscribe(e =>
        {
            // The block must be a MessageBlock. MESSAGE_BLOCK_COMPLETE carries it back with the
            // questId.
            var block = e.block as MessageBlock;

            messagePanel.SetData(block);

            PushPanel(messagePanel.gameObject);

            messagePanel.Show(() =>
            {
                // progress message until the last chunk
                stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT)
                        .TakeWhile(a => !messagePanel.HasEnded())
                        .Subscribe(a => messagePanel.Next(), () =>
                        {
                            PopPanel(messagePanel.gameObject);

                            messagePanel.Hide(() =>
                            {
                                stream.Publish(new QuestEvent
                                {
                                    type = QuestEvent.EventType.MESSAGE_BLOCK_COMPLETE,
                                    block = e.block,
                                    questId = e.questId
                                });
                            });
                        }).AddTo(subs);
            });
        });

        stream.EventsOfType<MessageEvent>().Where(e => e.type == MessageEvent.EventType.SHOW_MESSAGE).Subscribe(e =>
        {
            // The block must be an MMessageBlock. MESSAGE_COMPLETED sends back that same block.
            var block = e.block as MMessageBlock;

            messagePanel.SetData(block);

            PushPanel(messagePanel.gameObject);

            messagePanel.Show(() =>
            {
                // progress message until the last chunk
                stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT)
                        .TakeWhile(a => !messagePanel.HasEnded())
                        .Subscribe(a => messagePanel.Next(), () =>
                        {
                            PopPanel(messagePanel.gameObject);

                            messagePanel.Hide(() =>
                            {
                                stream.Publish(new MessageEvent
                                {
                                    type = MessageEvent.EventType.MESSAGE_COMPLETED,
                                    block = block
                                });
                            });
                        }).AddTo(subs);
            });
        });
    }

    /// <summary>
    /// Shows dialog blocks for quests and for message events. Each UI_NEXT advances until HasEnded,
    /// and the next press hides the dialog and pops it. The completion event waits for the pop's
    /// fade-out.
    /// </summary>
    void InitDialogPanel()
    {
        dialogPanel = InstantiatePanel<DialogPanel2>(dialogPanelPrefab);

        var stream = Game.gameStream;

        stream.EventsOfType<QuestEvent>().Where(e => e.type == QuestEvent.EventType.SHOW_DIALOG).Subscribe(e =>
        {
            var block = e.block as DialogBlock;

            dialogPanel.SetData(block);

            PushPanel(dialogPanel.gameObject);

            dialogPanel.Show(() =>
            {
                // progress dialog until the last dialog
                stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT)
                      .TakeWhile(a => !dialogPanel.HasEnded())
                      .Subscribe(a => dialogPanel.Next(), () =>
                      {
                          dialogPanel.Hide();

                          PopPanel(dialogPanel.gameObject, () =>
                          {
                              // QUEST_BLOCK_COMPLETE carries only the questId, not the block.
                              stream.Publish(new QuestEvent
                              {
                                  type = QuestEvent.EventType.QUEST_BLOCK_COMPLETE,
                                  questId = e.questId
                              });
                          });
                      }).AddTo(subs);
            });
        });

        stream.EventsOfType<MessageEvent>().Where(e => e.type == MessageEvent.EventType.SHOW_DIALOG).Subscribe(e =>
        {
            // The event's block is held as a DialogBlock. DIALOG_COMPLETED publishes that same
            // object.
            DialogBlock block = e.block as MDialogBlock;

            dialogPanel.SetData(block);

            PushPanel(dialogPanel.gameObject);

            dialogPanel.Show(() =>
            {
                // progress dialog until the last dialog
                stream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.UI_NEXT)
                        .TakeWhile(a => !dialogPanel.HasEnded())
                        .Subscribe(a => dialogPanel.Next(), () =>
                        {
                            dialogPanel.Hide();

                            PopPanel(dialogPanel.gameObject, () =>
                            {
                                stream.Publish(new MessageEvent
                                {
                                    type = MessageEvent.EventType.DIALOG_COMPLETED,
                                    block = block
                                });
                            });
                        }).AddTo(subs);
            });
        });
    }

    /// <summary>
    /// Sets up the shared full-screen fade panel for three sequences: game over on death, a fade to
    /// black when a side quest is abandoned, and a fade from white when a boss dies. Each one
    /// pushes the panel with zero transition and pops it with zero transition in OnComplete.
    /// </summary>
    void InitFadePanel()
    {
        var fadeObj = Instantiate(fadePanelPrefab, gameObject.transform, false);
        fadeObj.SetActive(false);

        fadePanel = fadeObj.GetComponent<FadePanel>();

        var stream = Game.gameStream;

        stream.EventsOfType<PlayerEvent>().Where(e => e.type == PlayerEvent.EventType.DIED).Subscribe(e =>
        {
            // push
            PushPanel(fadePanel.gameObject, 0f);

            // The game-over text is set before the sequence starts. The side-quest and boss fades
            // clear the text instead.
            fadePanel.SetData(LocalizationManager.instance.GetString(StringKey.GNR_GAME_OVER));

            // fade
            fadePanel.panel.DOKill();

            // Before this check, the push above has already raised the stack. A previous game-over
            // push is one higher than its pop, and the decrement below brings the count back to
            // what the new sequence will pop. For example, the first death makes it 1 and the
            // second makes it 2; after the kill it is 1, and the new pop makes it 0.
            if (fadePanelSeq != null && fadePanelSeq.IsActive() && fadePanelSeq.IsPlaying())
            {
                fadePanelSeq.Kill();
                stack--; // its pop will not run

                fadePanelSeq = null;
            }

            var seq = DOTween.Sequence();
            // Set before the sequence and written again in OnComplete, because the sequence tweens
            // the background to black.
            fadePanel.background.color = new Color32(42, 30, 19, 130);
            // Starts one above livesLeft.Value. When the NineLives modifier is active, a callback
            // after the fade-ins animates it to livesLeft.Value.
            fadePanel.lifeCounter.text = (Game.instance.gameData.mew.livesLeft.Value + 1).ToString();

            // appear background + text
            seq.Append(fadePanel.panel.DOFade(1f, 2.5f).SetEase(Ease.OutCubic));
            seq.Join(fadePanel.gameOverTextGroup.DOFade(1, 1f).SetDelay(1.5f).SetEase(Ease.OutCubic));
            
            if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.NineLives))
            {
                seq.Join(fadePanel.nineLivesGroup.DOFade(1, 1f).SetEase(Ease.OutCubic));

                seq.AppendCallback(() =>
                {
                    AnimationUtils.AnimateText<int>(ref fadePanel.lifeCounter,
                        Game.instance.gameData.mew.livesLeft.Value,
                        0.5f,
                        0f,
                        Color.white,
                        Color.white);
                });
            }

            seq.AppendInterval(1f);

            // fade out text
            seq.Append(fadePanel.gameOverTextGroup.DOFade(0, 1f).SetEase(Ease.InCubic));

            if (MewGameManager.Instance.IsModifierActive(MewGameModifiers.NineLives))
            {
                seq.Join(fadePanel.nineLivesGroup.DOFade(0, 1f).SetEase(Ease.InCubic));
            }

            // revert background
            seq.Join(fadePanel.background.DOColor(Color.black, 1f).SetEase(Ease.InCubic));
            seq.AppendCallback(() =>
            {
                // HIDDEN is published while the panel is still opaque, one second before its final
                // half-second fade-out.
                stream.Publish(new PanelSystemEvent
                {
                    type = PanelSystemEvent.EventType.HIDDEN
                });
            });

            seq.AppendInterval(1f);

            // hide
            seq.Append(fadePanel.panel.DOFade(0f, 0.5f).SetEase(Ease.OutCubic));
            seq.OnComplete(() =>
            {
                // Pops with zero transition, so MODAL_WINDOW_CLOSED is published here if nothing
                // else is on the stack.
                PopPanel(fadePanel.gameObject, 0f);

                fadePanel.Reset();

                fadePanel.background.color = new Color32(42, 30, 19, 130);
            });
            seq.Play();

            // Kept so that a second death or a Reset can kill this sequence while it plays.
            fadePanelSeq = seq;
        });

        // Runs only while the player is on a side quest. The town flow publishes EXIT for the same
        // confirmation, so the town panel and this fade run together.
        stream.EventsOfType<TownAction>()
              .Where(a => a.type == TownAction.ActionType.CONFIRM_ABANDON_QUEST
                          && Game.instance.gameData.player.quest.isOnSideQuest.Value)
              .Subscribe(a =>
        {
            // push
            PushPanel(fadePanel.gameObject, 0f);

            fadePanel.SetData(string.Empty);

            // fade
            fadePanel.panel.DOKill();
            
            var seq = DOTween.Sequence();
            fadePanel.background.color = Color.black;

            // fade to black 
            seq.AppendCallback(() =>
            {
                // disable input & stop music
                Game.instance.input.SetInputState(InputHandler.InputState.None);
                // Input is switched off before the fade starts and only restored in OnComplete, so
                // the player cannot act while the quest is swapped.
                Game.instance.audioManager.StopMusic(2f);
            });
            seq.Append(fadePanel.panel.DOFade(1f, 2f).SetEase(Ease.OutCubic));

            // abandon the side quest
            seq.AppendCallback(() =>
            {
                // Runs once the screen is fully black, after the 2-second fade. The total time is
                // 2 s of fade in, a 1 s hold and 1 s of fade out.
                Game.instance.questManager.AbandonSideQuest();
            });
            seq.AppendInterval(1f);
            
            // fade from black
            seq.Append(fadePanel.panel.DOFade(0f, 1f).SetEase(Ease.OutCubic));

            // done
            seq.OnComplete(() =>
            {
                PopPanel(fadePanel.gameObject, 0f);

                fadePanel.Reset();

                // The quest is reloaded and restarted after the panel has popped, and then
                // overworld music and world-map input come back.
                Game.instance.questManager.ReloadQuest();

                Game.instance.questManager.RestartQuest();
                
                // start music & enable input
                Game.instance.audioManager.PlayOverworldMusic();
                Game.instance.input.SetInputState(InputHandler.InputState.Worldmap);
            });
            // This sequence is not stored in fadePanelSeq, so neither a death nor Reset kills it.
            seq.Play();
        });

        // Only a combat END whose loser is an Enemy qualifies. Its prefab name must start with
        // EnemyType.Dragon and its enemyId must not start with EnemyType.NonBossDragonId.
        stream.EventsOfType<CombatEvent>().Where(e => e.type == CombatEvent.EventType.END).Subscribe(e =>
        {
            var lost = e.loser as Enemy;

            // show fade panel on boss completion
            if (lost != null
                && StringUtils.StartsWith(lost.staticData.enemyPrefab.name, EnemyType.Dragon)
                && !StringUtils.StartsWith(lost.staticData.enemyId, EnemyType.NonBossDragonId))
            {
                // push
                PushPanel(fadePanel.gameObject, 0f);

                fadePanel.SetData(string.Empty);

                // fade
                fadePanel.panel.DOKill();

                fadePanel.background.color = Color.white;

                var seq = DOTween.Sequence();

                // Fades in over the configured boss death duration, then fades out over 2 seconds
                // with linear easing, before the pop.
                seq.Append(fadePanel.panel.DOFade(1f, Game.instance.staticGameData.values.visuals.bossDyingFadeDuration).SetEase(Ease.Linear));

                seq.Append(fadePanel.panel.DOFade(0f, 2f).SetEase(Ease.Linear));
                
                seq.OnComplete(() =>
                {
                    PopPanel(fadePanel.gameObject, 0f);

                    fadePanel.Reset();
                });
                seq.Play();
            }
        });
    }

    /// <summary>
    /// Instantiates the reward panel prefab as an inactive child. Reset deactivates it along with
    /// the other children.
    /// </summary>
    void InitRewardPanel()
    {
        var rpObj = Instantiate(rewardPanelPrefab);
        rpObj.transform.SetParent(gameObject.transform, false);
        rpObj.SetActive(false);

        var stream = Game.gameStream;
    }

    /// <summary>
    /// Shows a panel for a fixed time without touching the stack. It fades in over panelFadeTime,
    /// calls onShown, waits `duration`, fades out, then deactivates the panel and calls onHidden.
    /// </summary>
    void ShowPanel(GameObject panel, float duration, TweenCallback onShown = null, TweenCallback onHidden = null)
    {
        var stream = Game.gameStream;

        if (nonModalPanelSeq != null && nonModalPanelSeq.IsActive())
        {
            // Complete(true) jumps the previous sequence to its end and fires its callbacks. Its
            // panel is therefore deactivated and its onHidden runs before the new panel starts.
            nonModalPanelSeq.Complete(true);
        }

        // show
        panel.SetActive(true);
        // Sorts one level above the current top modal panel. With two panels pushed, the top one
        // is at 20 and this one goes to 30.
        panel.GetComponent<Canvas>().sortingOrder = (stack + 1) * 10;

        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();

        canvasGroup.DOKill();

        canvasGroup.alpha = 0f;

        // Timed panels stay non-interactable for their whole life. Nothing in the sequence turns
        // interaction back on.
        canvasGroup.interactable = false;

        var seq = DOTween.Sequence();

        seq.Append(canvasGroup.DOFade(1f, settings.panelFadeTime));
        seq.AppendCallback(() =>
        {
            if (onShown != null) { onShown(); }
        });

        // delay
        seq.AppendInterval(duration);

        // hide
        seq.Append(canvasGroup.DOFade(0f, settings.panelFadeTime));
        seq.AppendCallback(() =>
        {
            panel.SetActive(false);
            if (onHidden != null) { onHidden(); }
        });

        seq.Play();

        nonModalPanelSeq = seq;
    }

    /// <summary>
    /// Short forms that use settings.panelFadeTime as the transition.
    /// </summary>
    void PushPanel(GameObject panel, TweenCallback onComplete = null, bool interactable = false)
    {
        PushPanel(panel, settings.panelFadeTime, onComplete, interactable);
    }

    void PopPanel(GameObject panel, TweenCallback onComplete = null)
    {
        PopPanel(panel, settings.panelFadeTime, onComplete);
    }

    /// <summary>
    /// Publishes MODAL_WINDOW_OPENED only when the count goes from 0 to 1, then raises the count
    /// and uses it for sorting order. The first panel gets 10 and the second 20, so a later push
    /// draws on top.
    /// </summary>
    void PushPanel(GameObject panel, float transitionTime, TweenCallback onComplete = null, bool interactable = false)
    {
        var stream = Game.gameStream;

        // notify the modal window opened
        if (stack == 0)
        {
            stream.Publish(new SystemEvent
            {
                type = SystemEvent.EventType.MODAL_WINDOW_OPENED
            });
        }

        // increase panel stack
        stack++;

        // show
        panel.SetActive(true);
        panel.GetComponent<Canvas>().sortingOrder = stack * 10;

        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();

        // Kills any fade still running on this panel. If a pop of the same panel is mid-fade, its
        // OnComplete never runs: no deactivation, no onComplete and no MODAL_WINDOW_CLOSED check.
        canvasGroup.DOKill();

        canvasGroup.alpha = 0f;

        // The `interactable` flag only applies while the panel fades in. Both branches below set
        // it to true once the panel is fully shown.
        canvasGroup.interactable = interactable;

        canvasGroup.blocksRaycasts = true;
        
        // With a zero transition the panel is opaque at once and onComplete runs synchronously,
        // before PushPanel returns.
        if (transitionTime > 0f)
        {
            canvasGroup.DOFade(1f, transitionTime).OnComplete(() =>
            {
                canvasGroup.interactable = true;

                if (onComplete != null) { onComplete(); }
            });
        }
        else
        {
            canvasGroup.alpha = 1f;

            canvasGroup.interactable = true;

            if (onComplete != null) { onComplete(); }
        }
    }

    /// <summary>
    /// Disables input on the panel and lowers the count at once. Deactivation, onComplete and the
    /// MODAL_WINDOW_CLOSED check wait for the fade. It does not check that the panel was pushed, so
    /// an extra pop takes the count below zero.
    /// </summary>
    void PopPanel(GameObject panel, float transitionTime, TweenCallback onComplete = null)
    {
        // disable panel
        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();

        // Kills any fade-in still running from PushPanel, and that push's onComplete is then never
        // called. Flows that wait on a push callback must not pop the panel before it fires.
        canvasGroup.DOKill();

        canvasGroup.interactable = false;

        canvasGroup.blocksRaycasts = false;

        // decrease panel stack
        stack--;

        if (transitionTime > 0f)
        {
            canvasGroup.DOFade(0f, transitionTime).OnComplete(() =>
            {
                panel.SetActive(false);

                // onComplete runs before the zero check. A push made in onComplete therefore
                // raises the count first, and MODAL_WINDOW_CLOSED is not published.
                if (onComplete != null) { onComplete(); }

                // notify the modal windows are all closed
                if (stack == 0)
                {
                    // Checked when the fade ends, not when the pop starts. A push made during the
                    // fade keeps the count above zero and suppresses this event.
                    Game.gameStream.Publish(new SystemEvent
                    {
                        type = SystemEvent.EventType.MODAL_WINDOW_CLOSED
                    });
                }
            });
        }
        else
        {
            // reset alpha
            canvasGroup.alpha = 0f;

            // Alpha is reset to 0 first, so the next push starts its fade from transparent.
            panel.SetActive(false);

            if (onComplete != null) { onComplete(); }

            // notify the modal windows are all closed
            if (stack == 0)
            {
                Game.gameStream.Publish(new SystemEvent
                {
                    type = SystemEvent.EventType.MODAL_WINDOW_CLOSED
                });
            }
        }
    }

    /// <summary>
    /// Returns the UI to an empty state. It disposes every flow subscription in `subs`, kills
    /// tweens on each child's CanvasGroup and transform, deactivates the children, and zeroes the
    /// stack. MODAL_WINDOW_CLOSED is published once, and only if something was open.
    /// </summary>
    void Reset(SystemEvent e)
    {
        subs.Clear();

        // disable all panels
        int childCount = gameObject.transform.childCount;

        // childCount is read once before the loop. The loop only deactivates children and never
        // removes any.
        for (int i = 0; i < childCount; i++)
        {
            var child = gameObject.transform.GetChild(i).gameObject;

            var tweenGroup = child.GetComponent<CanvasGroup>();
            if (tweenGroup != null)
            {
                tweenGroup.DOKill();
            }

            child.transform.DOKill();

            child.SetActive(false);
        }

        // notify the modal windows are all closed
        if (stack > 0)
        {
            // Zeroed directly rather than through PopPanel, so no per-panel callbacks run.
            stack = 0;

            Game.gameStream.Publish(new SystemEvent
            {
                type = SystemEvent.EventType.MODAL_WINDOW_CLOSED
            });
        }

        if (fadePanelSeq != null && fadePanelSeq.IsActive() && fadePanelSeq.IsPlaying())
        {
            // Kill skips OnComplete, so no pop runs for the game-over panel. The stack has already
            // been zeroed above.
            fadePanelSeq.Kill();
        }
    }

    /// <summary>
    /// Instantiates the prefab, looks up T on its root, and parents it under this object with
    /// worldPositionStays false, so the prefab's local layout is kept. The panel starts inactive
    /// until something pushes or shows it.
    /// </summary>
    T InstantiatePanel<T>(GameObject prefab) where T : MonoBehaviour
    {
        T panelScript = Instantiate(prefab).GetComponent<T>();
        panelScript.gameObject.transform.SetParent(gameObject.transform, false);
        panelScript.gameObject.SetActive(false);

        return panelScript;
    }

    /// <summary>
    /// Timing values used by PushPanel, PopPanel, ShowPanel and the text panel.
    /// </summary>
    [Serializable]
    public class Settings
    {
        // transitions
        public float panelFadeTime = 0.5f;

        /// <summary>
        /// Hold time in seconds for the text panel, between its fade-in and fade-out.
        /// </summary>
        public float textPanelDelay = 1.5f;
    }
}
