/*
 * Drives the world-map heads-up display by reacting to events on the shared game stream and to
 * reactive player data, showing, hiding and fading UI groups with DOTween tweens. Initialize,
 * which receives the Game, sets up pooled world buttons that appear while the player stands in a
 * trigger, pooled objective trackers that follow quest targets, and the menu buttons. Start wires
 * the level and XP display, the minimap fades, the world-UI visibility rules and the flying
 * button. LateUpdate reads m_Game, so it does nothing until Initialize has run. Subscriptions tied
 * to the current trigger button live in buttonSubs and objective-tracker loops live in subs, and
 * clearing either cancels them.
 */
using System;
using UnityEngine;
using TMPro;
using I2.Loc;
using DG.Tweening;
using UnityEngine.UI;
using UniRx;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;

namespace CatQuest.UI {
	public class WorldMapHUD : Window {

	[SerializeField]
		private TextMeshProUGUI m_LevelText;
		[SerializeField]
		private CanvasGroup m_CombatStatsGroup;
		[SerializeField]
		private RectTransform m_CombatGroupTransform;
		[SerializeField]
		private Button m_InventoryButton;
		[SerializeField]
		private Button m_MinimapButton;
		[SerializeField]
		private Button m_FlyingButton;

		[SerializeField]
		private CanvasGroup m_LevelUpCanvasGroup;
		[SerializeField]
		private Button m_LevelUpEmblem;
		[SerializeField]
		private ResourceBar m_LevelUpProgressBar;
		[SerializeField]
		private Image m_DyingOverlay;

		[SerializeField]
		private CanvasGroup m_LevelStatsGroup;
		[SerializeField]
		private IconText m_StatHp;
		[SerializeField]
		private IconText m_StatAtk;
		[SerializeField]
		private IconText m_StatMag;

		[SerializeField]
		private CanvasGroup m_LevelEmblemGroup;

		[SerializeField]
		private CanvasGroup m_TopLeftGroup;
		[SerializeField]
		private CanvasGroup m_TopRightGroup;
		[SerializeField]
		private CanvasGroup m_BottomLeftGroup;
		[SerializeField]
		private CanvasGroup m_BottomRightGroup;
		[SerializeField]
		private CanvasGroup m_BottomMiddleGroup;

		[SerializeField]
		private GameObject objectiveTrackerGroup;
		[SerializeField]
		private GameObject objectiveTrackerPrefab;
		/// <summary>
		/// Holds one tracker per OBJECTIVE_START event; Reset deactivates every tracker through the
		/// pool's OnReset hook.
		/// </summary>
		private ObjectPool objectiveTrackerPool;

		[SerializeField]
		private CanvasGroup buttonGroup;
		[SerializeField]
		private GameObject buttonPrefab;
		/// <summary>
		/// Holds world buttons parented under buttonGroup, so fading buttonGroup fades every button
		/// at once.
		/// </summary>
		private ObjectPool buttonPool;

		[SerializeField]
		private Image atmosphere;

		[SerializeField]
		private float m_ButtonOffset = 0.55f;

		private Game m_Game;

		/// <summary>
		/// Holds the ENTER-press listener and the exit watcher for the trigger the player is
		/// currently in. It is cleared on each new trigger entry, on a consumed press and on exit,
		/// so at most one trigger's listener answers an ENTER press.
		/// </summary>
		private CompositeDisposable buttonSubs = new CompositeDisposable();

		/// <summary>
		/// Holds every objective tracker's per-frame loop. Clearing it on reset disposes the loops
		/// without running their completion callback, which is why Reset also resets the tracker
		/// pool.
		/// </summary>
		private CompositeDisposable subs = new CompositeDisposable();

		/// <summary>
		/// Vertical canvas offset applied to trackers, and the value objectiveTrackerMinimapOffset
		/// returns to when the minimap closes.
		/// </summary>
		public float objectiveTrackerOffset;
		/// <summary>
		/// Current tracker offset. It is tweened to 0 while the minimap opens and back when it
		/// closes, and tracker loops rewrite it each frame when the minimap is neither opening nor
		/// opened.
		/// </summary>
		private float objectiveTrackerMinimapOffset;

		/// <summary>
		/// Set by the level-up stats popup; while true, LateUpdate keeps the popup beside the
		/// player for at most 5 seconds.
		/// </summary>
		private bool showLevelUpStats;
		private float showLevelUpStatsElapsed;

		public override void Initialize(Game game) {
			PlayerData player = game.gameData.player;
			m_Game = game;
			GameStream gameStream = Game.gameStream;

			// A single trigger stream is split into enter and exit; an exit with a null trigger is
			// handled on its own further down.
			var triggerEvent = gameStream.EventsOfType<WorldMapTriggerEvent>();
			var triggerEnter = triggerEvent
				.Where(e => e.type == WorldMapTriggerEvent.EventType.ENTER);
			var triggerExit = triggerEvent
				.Where(e => e.type == WorldMapTriggerEvent.EventType.EXIT);

			// Setup world buttons.
			buttonPool = ObjectPool.Create(buttonPrefab, new ObjectPool.Settings() {
				initialSize = 2,
				canGrow = true,
				OnCreate = (obj) => {
					// Parenting with worldPositionStays false keeps the prefab's local layout, and
					// new buttons start inactive so the pool sees them as free.
					obj.transform.SetParent(buttonGroup.transform, false);
					obj.SetActive(false);
				},
				IsActive = (obj) => {
					// activeInHierarchy is also false while buttonGroup itself is deactivated
					// after the minimap fade-out.
					return obj.activeInHierarchy;
				},
				OnReset = (obj) => {
					obj.GetComponent<WorldButton>().HideButton();
				}
			});

			triggerEnter.Subscribe(e => {
				GameTrigger trigger = e.trigger;

				// Disposing first drops the previous trigger's listener and exit watcher, so an
				// overlapping earlier trigger cannot fire after the player steps into this one.
				buttonSubs.Clear();

				// Hide all the active buttons.
				buttonPool.ForEach(obj => {
					// A button already showing for this same trigger is switched off at once
					// rather than animated, so the fresh button taken from the pool below is the
					// only one for it; buttons for other triggers animate out.
					if(obj.activeInHierarchy) {
						WorldButton button = obj.GetComponent<WorldButton>();
						if(button.trigger == trigger) {
							obj.SetActive(false);
						}
						else {
							button.HideButtonAnimated();
						}
					}
				});

				// Setup the current trigger's button.
				WorldButton worldButton = buttonPool.Get().GetComponent<WorldButton>();
				// The second argument is true only when the Triggers feature flag is set and the
				// player is not in combat.
				worldButton.ShowButtonAnimated(trigger, Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) && !Game.instance.gameData.player.combat.isInCombat.Value);

				// Listen net button click event.
				gameStream
					.EventsOfType<PlayerAction>()
					.Where(a => a.type == PlayerAction.ActionType.ENTER)
					.Where(a => Game.instance.HasFeatureControlFlag(FeatureControls.Triggers) && !Game.instance.gameData.player.combat.isInCombat.Value && !Game.instance.gameData.system.IsMinimapOpening && !Game.instance.gameData.system.IsMinimapClosing && !Game.instance.gameData.system.IsInventoryOpening && !Game.instance.gameData.system.IsInventoryClosing && !Game.instance.gameData.system.IsMinimapOpened && !Game.instance.gameData.system.IsInventoryOpened)
					.TakeWhile(a => !Game.instance.sceneManager.IsInTransition)
					.TakeUntil(triggerExit.Where(te => te.trigger == trigger))
					.SubscribeWithState2(worldButton, e, (PlayerAction a, WorldButton wb, WorldMapTriggerEvent t) => {
						// Order: announce the trigger action, stop the player, play the sound,
						// then dispatch by trigger type in EnterTrigger. Presses reach here only
						// when no minimap or inventory is open or animating. TakeWhile ends this
						// listener for good if a press arrives during a scene transition, and
						// TakeUntil ends it when this trigger is exited.
						Game.gameStream.Publish(new TriggerAction(){type = TriggerAction.ActionType.Enter, trigger = t.trigger});
						Game.instance.player.StopMove();
						wb.PlayButtonSound();
						EnterTrigger(t);

						bool IsArcaneAltarTrigger = t.trigger is ArcaneAltarTrigger;
						bool IsAtKitCatChest = t.trigger is ChestTrigger && Game.instance.sceneManager.currentScene.type == SceneType.KitCat;
						// Arcane altars and chests inside the KitCat scene keep their button and
						// listener so they can be pressed again without leaving. Every other
						// trigger clears buttonSubs, which also disposes this very listener.
						bool retainButton = IsArcaneAltarTrigger || IsAtKitCatChest;

						if(!retainButton) {
							buttonSubs.Clear();
							wb.HideButtonAnimated();
						}
					})
					.AddTo(buttonSubs);

				// Destroy button when trigger exit.
				triggerExit
					.Where(te => te.trigger == e.trigger)
					.Take(1)
					.SubscribeWithState(worldButton, (WorldMapTriggerEvent _, WorldButton wb) => {
						// Take(1) makes this run once; clearing buttonSubs here also disposes the
						// ENTER listener for the trigger just left.
						buttonSubs.Clear();
						wb.HideButtonAnimated();
					})
					.AddTo(buttonSubs);
			});

			triggerEvent
				.Where(e => e.type == WorldMapTriggerEvent.EventType.EXIT && e.trigger == null)
				.Subscribe(e => {
					// An exit with no trigger resets the whole pool, whose OnReset hook calls
					// HideButton on each button.
					buttonPool.Reset();
					buttonSubs.Clear();
				});

			// Setup objective tracker.
			var questEvent = gameStream.EventsOfType<QuestEvent>();
			var questStart = questEvent
				.Where(e => e.type == QuestEvent.EventType.OBJECTIVE_START);
			objectiveTrackerPool = ObjectPool.Create(objectiveTrackerPrefab, new ObjectPool.Settings() {
				initialSize = 1,
				canGrow = true,
				OnCreate = (obj) => {
					// Trackers start inactive under their group until UpdateObjectiveTrackers
					// activates one.
					obj.transform.SetParent(objectiveTrackerGroup.transform, false);
					obj.SetActive(false);
				},
				IsActive = (obj) => {
					return obj.activeInHierarchy;
				},
				OnReset = (obj) => {
					obj.SetActive(false);
				}
			});

			questStart.Subscribe(e => {
				// Each objective start takes its own tracker, so several objectives can be tracked
				// at once.
				UpdateObjectiveTrackers(e);
			});

			// Setup inventory menu button.
			m_InventoryButton.OnClickAsObservable().Subscribe(e => {
				// Toggles the inventory with no tab preselected.
				gameStream.Publish(new InventoryAction(){type = InventoryAction.ActionType.TOGGLE, tab = InventoryWindow.TabType.None});
			});

			m_MinimapButton.OnClickAsObservable().Subscribe(e => {
				Game.gameStream.Publish(new PlayerAction(){type = PlayerAction.ActionType.TOGGLE_MINIMAP});
			});

			m_FlyingButton.OnClickAsObservable().Subscribe(e => {
				Game.gameStream.Publish(new PlayerAction(){type = PlayerAction.ActionType.TOGGLE_FLYING});
			});

			gameStream.EventsOfType<PlayerAction>().Where(e => e.type == PlayerAction.ActionType.OPEN_MINIMAP).Subscribe(e => {
				// The minimap button shows a zoom-in icon while the minimap is open and a zoom-out
				// icon once it closes.
				m_MinimapButton.image.sprite = SpriteLoader.Get("Sprites/ui_undithered", "UI_zoomin");
			});
			gameStream.EventsOfType<PlayerAction>().Where(e => e.type == PlayerAction.ActionType.CLOSE_MINIMAP).Subscribe(e => {
				m_MinimapButton.image.sprite = SpriteLoader.Get("Sprites/ui_undithered", "UI_zoomout");
			});

			// Hide certain controls during cinematics.
			gameStream.EventsOfType<SceneEvent>().Where(e => e.type == SceneEvent.EventType.Entered).Subscribe(_ => {
				// Trackers are hidden through the shared flag, which every tracker loop reads each
				// frame. The atmosphere image is also turned off in the listed interior-style
				// scene types.
				Game.instance.gameData.system.ShowObjectiveTrackers.Value = false;
				m_MinimapButton.gameObject.SetActive(false);
				m_FlyingButton.gameObject.SetActive(false);

				if(Game.instance.sceneManager.currentScene.type == SceneType.KitCat || Game.instance.sceneManager.currentScene.type == SceneType.Temple || Game.instance.sceneManager.currentScene.type == SceneType.Subscene || Game.instance.sceneManager.currentScene.type == SceneType.MewGameEnd) {
					atmosphere.gameObject.SetActive(false);
				}
			});
			gameStream.EventsOfType<SceneEvent>().Where(e => e.type == SceneEvent.EventType.Exited).Subscribe(_ => {
				Game.instance.gameData.system.ShowObjectiveTrackers.Value = true;
				m_MinimapButton.gameObject.SetActive(true);
				// Leaving a scene restores the buttons, but the flying button only if Flying is
				// unlocked.
				m_FlyingButton.gameObject.SetActive(Game.instance.IsUnlocked(Unlockables.Flying));
				atmosphere.gameObject.SetActive(true);
			});

			// Handle game reset.
			objectiveTrackerMinimapOffset = objectiveTrackerOffset;
			gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e => {
				Reset();
			});

			gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.LATE_RESET).Subscribe(e => {
				LateReset();
			});

			// Re-enables the atmosphere image whenever the overworld scene becomes active.
			gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED && Game.instance.sceneManager.currentScene.type == SceneType.Overworld).Subscribe(e => {
				atmosphere.gameObject.SetActive(true);
			});
		}

		private void Start() {
			PlayerData playerData = Game.instance.gameData.player;
			// Both popups start invisible; they are only ever faded in by the sequences below.
			m_LevelStatsGroup.alpha = 0f;
			m_LevelUpCanvasGroup.alpha = 0f;
			var stats = Game.instance.staticGameData.values.playerStats;

			GameStream gameStream = Game.gameStream;

			// Recomputes the previous level's base stats with the same formula (level minus 1) and
			// shows the gain. For example, if the old health is 100 and hp.baseValue is now 112,
			// the text animates from "+0" to "+12" in green after the group finishes fading in.
			TweenCallback showStats = delegate() {
				var oldLevel = playerData.progression.level.Value - 1;
				int oldHealth = Formula.GetStatValue(stats.baseHealth, stats.healthMultiplierPerLevel, oldLevel);
				int oldAttack = Formula.GetStatValue(stats.baseAttack, stats.attackMultiplierPerLevel, oldLevel);
				int oldMagic = Formula.GetStatValue(stats.baseMagic, stats.magicMultiplierPerLevel, oldLevel);
				showLevelUpStats = true;
				showLevelUpStatsElapsed = 0f;
				m_StatHp.SetText("+0");
				m_StatAtk.SetText("+0");
				m_StatMag.SetText("+0");
				// With the default 3-second delay the group fades in over 0.25 s, runs the
				// callback, then fades out 3 s later and deactivates: 3.5 s in total.
				FadeInCanvasGroup(m_LevelStatsGroup, delegate() {
					Color newColor = new Color32(20, 249, 41, 255);
					m_StatHp.SetTextAnimated<string>($"+{playerData.combat.hp.baseValue - oldHealth}", 0.25f, Color.white, newColor);
					m_StatAtk.SetTextAnimated<string>($"+{playerData.combat.attack.baseValue - oldAttack}", 0.25f, Color.white, newColor);
					m_StatMag.SetTextAnimated<string>($"+{playerData.combat.magic.baseValue - oldMagic}", 0.25f, Color.white, newColor);
				});
			};
			playerData.progression.level.Subscribe(v => {
				m_LevelText.text = v.ToString();
			});
			playerData.progression.xp.Subscribe(v => {
				// XP changes before the game has started update the bar silently; after that each
				// change plays an animated sequence.
				bool gameStarted = Game.instance.gameData.system.GameStarted;
				if(gameStarted) {
					Sequence s = DOTween.Sequence();
					int level = playerData.progression.level.Value;

					// Fade in level up bar.
					s.Append(m_LevelUpCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutExpo));

					// Complete progress bar if leveling up.
					if(level > playerData.progression.lastLevel) {
						// Update level text.
						m_LevelText.text = playerData.progression.lastLevel.ToString();
						s.AppendCallback(delegate() {
							m_LevelUpProgressBar.UpdateBar(1, 1, true);
						});
						s.AppendInterval(0.5f);
						s.Append(m_LevelText.rectTransform.DOScale(new Vector3(1.5f, 1.5f, 1f), 0.25f).SetEase(Ease.OutExpo));
						s.Join(m_LevelText.DOText(level.ToString(), 0.25f));
						s.Append(m_LevelText.rectTransform.DOScale(new Vector3(1f, 1f, 1f), 0.25f).SetEase(Ease.InExpo));
						s.AppendCallback(delegate() {
							m_LevelUpProgressBar.UpdateBar(0, 1, false);
						});

						s.AppendCallback(showStats);
					}

					// Update the progress bar.
					s.AppendCallback(delegate() {
						// Reads xp at the time the callback runs and divides by the NakedCat
						// threshold when that modifier is active, otherwise by the normal
						// threshold for the level captured when the sequence was built.
						m_LevelUpProgressBar.UpdateBar(playerData.progression.xp.Value, MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat) ? Formula.MewExpToNextLevel(level) : Formula.ExpToNextLevel(level), true);
					});
					// Holds the bar for 3 s; OnComplete kills any other tween still on the group
					// before fading it out.
					s.AppendInterval(3);
					s.OnComplete(delegate() {
						m_LevelUpCanvasGroup.DOKill();
						m_LevelUpCanvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InExpo);
					});

					// lastLevel is updated as soon as the sequence is built, so another XP change
					// during the animation will not replay the level-up.
					playerData.progression.lastLevel = level;
				}
				else {
					m_LevelUpProgressBar.UpdateBar(v, MewGameManager.Instance.IsModifierActive(MewGameModifiers.NakedCat) ? Formula.MewExpToNextLevel(playerData.progression.level.Value) : Formula.ExpToNextLevel(playerData.progression.level.Value), true);
					m_LevelUpCanvasGroup.alpha = 0f;
				}
			});

			// Level emblem interaction.
			m_LevelUpEmblem.OnClickAsObservable().Subscribe(_ => {
				Sequence s = DOTween.Sequence();

				s.Append(m_LevelUpCanvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutExpo));
				s.AppendInterval(3);
				s.Append(m_LevelUpCanvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InExpo));
				s.Play();
			});

			gameStream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP).Subscribe(a => {
				// The combat group and buttons are deactivated only after their 0.5 s fade
				// finishes. The bottom-right group is not in this list and stays visible.
				m_CombatGroupTransform.GetComponent<CanvasGroup>().DOFade(0f, 0.5f).OnComplete(delegate() {
					m_CombatGroupTransform.gameObject.SetActive(false);
				});
				buttonGroup.DOFade(0f, 0.5f).OnComplete(delegate() {
					buttonGroup.gameObject.SetActive(false);
				});
				CanvasGroup[] groups = new CanvasGroup[]{m_LevelEmblemGroup, m_TopLeftGroup, m_TopRightGroup, m_BottomLeftGroup, m_BottomMiddleGroup};
				for(int i = 0; i < groups.Length; i++) {
					FadeOut(groups[i]);
				}

				// Handle objective trackers.
				DOTween.To(() => objectiveTrackerMinimapOffset, (float f) => objectiveTrackerMinimapOffset = f, 0f, 0.5f).SetEase(Ease.InOutCubic);
			});
			gameStream.EventsOfType<PlayerAction>().Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP).Subscribe(a => {
				bool isFlying = Game.instance.gameData.player.worldmap.isFlying.Value;
				bool isTakingOff = Game.instance.gameData.player.worldmap.isTakingOff.Value;
				bool isLanding = Game.instance.gameData.player.worldmap.isLanding.Value;

				// && binds tighter than ||, so combat stats return when the player is on the
				// ground and not taking off, or is flying and landing.
				if(!isFlying && !isTakingOff || (isFlying && isLanding)) {
					FadeIn(m_CombatStatsGroup);
				}

				// OnStart activates buttonGroup before the fade so the fade-in is visible.
				buttonGroup.DOFade(1f, 0.5f).OnStart(delegate() {
					buttonGroup.gameObject.SetActive(true);
				});
				CanvasGroup[] groups = new CanvasGroup[]{m_LevelEmblemGroup, m_TopLeftGroup, m_TopRightGroup, m_BottomLeftGroup, m_BottomMiddleGroup};
				for(int i = 0; i < groups.Length; i++) {
					FadeIn(groups[i]);
				}

				// Handle objective trackers.
				DOTween.To(() => objectiveTrackerMinimapOffset, (float f) => objectiveTrackerMinimapOffset = f, objectiveTrackerOffset, 0.5f).SetEase(Ease.InOutCubic);
			});

			// With a uiScale of 1 the combat group is drawn at 1.2 times size.
			m_CombatGroupTransform.localScale = Vector3.one * Game.instance.uiScale * 1.2f;

			// Unlike the minimap list, this set includes the bottom-right group and leaves out the
			// level emblem.
			CanvasGroup[] worldUIGroups = new CanvasGroup[]{m_TopLeftGroup, m_TopRightGroup, m_BottomLeftGroup, m_BottomRightGroup, m_BottomMiddleGroup};
			gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_OPENED).Subscribe(e => {
				// Turn off world ui when modal windows are open.
				Game.instance.gameData.system.ShowWorldUI.Value = false;
				Game.gameStream.Publish(new SystemEvent(){type = SystemEvent.EventType.UPDATE_WORLD_UI});
			});
			gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.MODAL_WINDOW_CLOSED).Subscribe(e => {
				// Turn on world ui when modal windows are closed.
				Game.instance.gameData.system.ShowWorldUI.Value = true;
				Game.gameStream.Publish(new SystemEvent(){type = SystemEvent.EventType.UPDATE_WORLD_UI});
			});
			gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.UPDATE_WORLD_UI).Subscribe(e => {
				// World UI fades in only when it is allowed to show and both the inventory and the
				// minimap may open; any other combination fades it out.
				if(Game.instance.gameData.system.ShowWorldUI.Value && Game.instance.gameData.system.CanOpenInventory && Game.instance.gameData.system.CanOpenMinimap) {
					for(int i = 0; i < worldUIGroups.Length; i++) {
						FadeIn(worldUIGroups[i]);
					}
				}
				else {
					for(int i = 0; i < worldUIGroups.Length; i++) {
						FadeOut(worldUIGroups[i]);
					}
				}
			});
			// These groups stay hidden until the first UPDATE_WORLD_UI event.
			for(int i = 0; i < worldUIGroups.Length; i++) {
				worldUIGroups[i].alpha = 0f;
			}

			// Handle flying button
			playerData.combat.isInCombat.Where(v => Game.instance.sceneManager.currentScene.type == SceneType.Overworld).Subscribe(v => {
				m_FlyingButton.enabled = !v;
				m_FlyingButton.interactable = !v;
				m_FlyingButton.image.DOKill();
				m_FlyingButton.image.DOFade(v ? 0.6f : 1f, 0.25f);
			});
			// Any change to the unlock set re-evaluates whether the flying button exists.
			playerData.meta.unlocks.Subscribe(v => {
				m_FlyingButton.gameObject.SetActive(Game.instance.IsUnlocked(Unlockables.Flying));
			});
			playerData.worldmap.isTakingOff.Subscribe(v => {
				// Combat stats hide when a take-off starts from the ground and return when a
				// landing starts while flying.
				if(!Game.instance.gameData.player.worldmap.isFlying.Value && v) {
					FadeOut(m_CombatStatsGroup);
				}
			});
			playerData.worldmap.isLanding.Subscribe(v => {
				if(Game.instance.gameData.player.worldmap.isFlying.Value && v) {
					FadeIn(m_CombatStatsGroup);
				}
			});
		}

		/// <summary>
		/// Activates the group, replaces any running tween, and chains a delayed fade-out, so the
		/// group flashes in and then leaves on its own.
		/// </summary>
		private void FadeInCanvasGroup(CanvasGroup canvasGroup, Action onFadedIn = null, float delaySeconds = 3) {
			canvasGroup.gameObject.SetActive(true);
			canvasGroup.DOKill();
			canvasGroup.DOFade(1f, 0.25f).SetEase(Ease.OutCubic).OnComplete(delegate() {
				if(onFadedIn != null) {
					onFadedIn();
				}

				FadeOutCanvasGroup(canvasGroup, delaySeconds);
			});
		}

		private void FadeOutCanvasGroup(CanvasGroup canvasGroup, float delaySeconds) {
			canvasGroup.DOKill();
			// SetDelay holds the group fully visible for delaySeconds before the 0.25 s fade
			// begins.
			canvasGroup.DOFade(0f, 0.25f).SetEase(Ease.InCubic).SetDelay(delaySeconds).OnComplete(delegate() {
				canvasGroup.gameObject.SetActive(false);
			});
		}

		private void UpdatePlayerCombatHUD() {
			// Skips the frame when Initialize has not run or the group was deactivated by the
			// minimap fade-out.
			if(null == m_Game || !m_CombatGroupTransform.gameObject.activeSelf) {
				return;
			}

			// Pins the combat group 0.7 world units below the player's map position, converted to
			// canvas space.
			Vector3 screenPos = m_Game.guiSystem.WorldToCanvasPoint(m_Game.gameData.player.worldmap.position.Value + Vector3.down * 0.7f);
			m_CombatGroupTransform.transform.position = screenPos;
		}

		/// <summary>
		/// LateUpdate runs after every Update in the frame, so it positions the HUD after other
		/// scripts have run their Update.
		/// </summary>
		private void LateUpdate() {
			if(null == m_Game) {
				return;
			}

			UpdatePlayerCombatHUD();

			// Update level stats gain
			if(showLevelUpStats) {
				m_LevelStatsGroup.transform.position = m_Game.guiSystem.WorldToCanvasPoint(m_Game.gameData.player.worldmap.position.Value + new Vector3(0.75f, 0.25f, 0f));
				showLevelUpStatsElapsed += Time.deltaTime;
				// 5 s outlasts the popup's 3.5 s fade cycle, so the popup follows the player until
				// it has faded out.
				if(showLevelUpStatsElapsed > 5f) {
					showLevelUpStats = false;
				}
			}
		}

		/// <summary>
		/// Works on x and y only, with z left at 0. A and B are segment directions, d is their 2D
		/// cross product, w is the parameter along the first segment and u the parameter along the
		/// second; both must lie in 0..1 for the segments to cross. Example: (0,0)-(2,0) against
		/// (1,-1)-(1,1) gives d=4, u=0.5, w=0.5, so the intersection is (1,0). For parallel
		/// segments d is 0, the float division gives infinity or NaN, the range test fails and
		/// false is returned.
		/// </summary>
		private bool LineIntersectionPoint(Vector3 ps1, Vector3 pe1, Vector3 ps2, Vector3 pe2, out Vector3 intersection) {
			// Get A,B of first line - points : ps1 to pe1
			intersection = Vector3.zero;
			float A1 = pe1.x - ps1.x;
			float B1 = pe1.y - ps1.y;

			// Get A,B of second line - points : ps2 to pe2
			float A2 = pe2.x - ps2.x;
			float B2 = pe2.y - ps2.y;

			// Get delta
			float d = (-A2*B1 + A1*B2);
			float u = (-B1*(ps1.x - ps2.x)+A1*(ps1.y-ps2.y))/d;
			float w = (A2*(ps1.y - ps2.y) - B2*(ps1.x-ps2.x))/(-A2*B1+A1*B2);

			// now return the Vector2 intersection point
			if(u >= 0f && u <= 1f && w >= 0f && w <= 1f) {
				intersection.x = ps1.x + (w * (A1));
				intersection.y = ps1.y + (w * (B1));

				return true;
			}
			else {
				return false;
			}
		}

		private bool PointInLineSegment(Vector3 point, Vector3 start, Vector3 end) {
			// Inclusive bounding-box test in x and y; it tells whether a point lies between screen
			// center and target.
			return point.x >= Mathf.Min(start.x, end.x) && point.x <= Mathf.Max(start.x, end.x) && point.y >= Mathf.Min(start.y, end.y) && point.y <= Mathf.Max(start.y, end.y);
		}

		private void FadeOut(CanvasGroup cg) {
			// Input is blocked at once, and the object is deactivated only after the fade
			// finishes.
			cg.interactable = false;
			cg.DOKill();
			cg.DOFade(0f, 0.25f).SetEase(Ease.InCubic).OnComplete(delegate() {
				cg.gameObject.SetActive(false);
			});
		}

		private void FadeIn(CanvasGroup cg) {
			// Activated first so the fade is visible; input returns only once fully opaque.
			cg.gameObject.SetActive(true);
			cg.DOKill();
			cg.DOFade(1f, 0.25f).SetEase(Ease.InCubic).OnComplete(delegate() {
				cg.interactable = true;
			});
		}

		private void UpdateObjectiveTrackers(QuestEvent e) {
			// Runs one tracker for the objective until an OBJECTIVE_END with the same block
			// arrives.
			GameObject objectiveTracker = objectiveTrackerPool.Get();
			if(objectiveTracker == null) {
				Debug.LogErrorFormat($"WorldMapHUD::ObjectiveTracker is null!!!");
				return;
			}

			// These locals are captured by the per-frame closure and persist across frames;
			// wasInViewport starting false makes the first frame behave as a fresh transition.
			bool wasInViewport = false;
			bool hideInView = false;
			bool isRotating = false;
			Vector3 targetPos;
			// Spawner objectives target the spawner and hide the tracker while it is on screen;
			// every other objective type resolves a quest trigger.
			switch(e.objectiveType) {
				case ObjectiveType.SPAWNER:{
					EnemySpawner spawner = Game.instance.enemyManager.GetSpawner(e.spawnerId);
					targetPos = spawner.transform.position;
					hideInView = true;
					break;
				}

				default:
				case ObjectiveType.GOTO:
				case ObjectiveType.CAVE:
				case ObjectiveType.ENTER:
				case ObjectiveType.EVENT: {
					GameTrigger trigger = Game.instance.questManager.GetTrigger(e.triggerId);
					targetPos = trigger.transform.position;
					break;
				}
			}

			// Canvas size is read once here, so a canvas resize during tracking is not picked up.
			Vector2 canvasSize = (objectiveTracker.GetComponentInParent<Canvas>().transform as RectTransform).rect.size;
			float canvasScale = Game.instance.guiSystem.GetComponentInChildren<CanvasScaler>().scaleFactor;
			RectTransform trackerRect = objectiveTracker.GetComponent<RectTransform>();
			// Pooled trackers may carry an earlier scale, rotation or pulse, so all three are
			// reset before the endless 1 to 1.3 yoyo pulse starts.
			trackerRect.localScale = Vector2.one;
			trackerRect.localRotation = Quaternion.Euler(Vector3.zero);
			trackerRect.DOKill();
			trackerRect.DOScale(1.3f, 0.5f).SetLoops(-1, LoopType.Yoyo);
			// The plane through right, up and the origin is z = 0, the plane the map's
			// screen-corner rays are projected onto.
			Plane plane = new Plane(Vector3.right, Vector3.up, Vector3.zero);

			System.IObservable<QuestEvent> questEnd = Game.gameStream
				.EventsOfType<QuestEvent>()
				.Where(evt =>
					evt.type == QuestEvent.EventType.OBJECTIVE_END
				)
				.Where(evt =>
					evt.block == e.block
				);
			
			objectiveTracker.SetActive(true);
			// StartWith(0) runs the body once immediately so the tracker is placed before the
			// first frame tick; the second callback deactivates the tracker when the objective
			// ends.
			Observable.EveryUpdate()
				.TakeUntil(questEnd)
				// Force 1 update. 
				.StartWith(0)
				.SubscribeWithState2(objectiveTracker, trackerRect, (long e2, GameObject tracker, RectTransform trackerTransform) => {
					bool show = Game.instance.gameData.system.ShowObjectiveTrackers.Value;
					tracker.SetActive(show);
					if(!show) {
						return;
					}

					// Vertical percentage offset.
					float vOffsetPercentage = objectiveTrackerOffset / canvasSize.y;

					// Calculate the bounds of the canvas screen.
					float hOffsetPercentage = (trackerTransform.rect.height / 2) / canvasSize.y;
					float vMax = vOffsetPercentage;
					float vMin = 1f - vOffsetPercentage - hOffsetPercentage;

					// Check if the object is behind the screen.
					Vector3 screenPos = Game.instance.worldCamera.WorldToViewportPoint(targetPos);
					bool isInViewport = screenPos.x >= 0f && screenPos.x <= 1f && screenPos.y >= vMax && screenPos.y <= vMin;

					// If the screen area is not being zoomed in or zoomed out.
					if(!Game.instance.gameData.system.IsMinimapOpening && !Game.instance.gameData.system.IsMinimapOpened) {
						// Dynamically adjust the objective tracker depending on the visibility of the tracking markers.
						if(screenPos.y < vMax) {
							// Scale the offset based on how far behind the screen it is.
							objectiveTrackerMinimapOffset = Mathf.InverseLerp(0f, vOffsetPercentage, screenPos.y) * objectiveTrackerOffset;
						}
						else {
							// Offset fully.
							objectiveTrackerMinimapOffset = objectiveTrackerOffset;
						}
					}

					// For an off-screen target, the screen corners (bottom-left, bottom-right,
					// top-right, top-left) are projected onto the map plane to get the visible
					// area's outline.
					if(!isInViewport) {
						// Get the four corners of the viewport.
						Vector2[] cornerVectors = {new Vector2(0f, 0f), new Vector2(Screen.width, 0f), new Vector2(Screen.width, Screen.height), new Vector2(0f, Screen.height)};
						Vector3[] cornerPoints = {new Vector3(), new Vector3(), new Vector3(), new Vector3()};
						for(int i = 0; i < cornerVectors.Length; i++) {
							Ray ray = Game.instance.worldCamera.ScreenPointToRay(cornerVectors[i]);
							float d;
							plane.Raycast(ray, out d);
							cornerPoints[i] = ray.GetPoint(d);
						}

						// Construct a line between the target and the camera.
						Ray centerRay = Game.instance.worldCamera.ScreenPointToRay(new Vector2(Screen.width * 0.5f, Screen.height * 0.5f));
						float dist;
						plane.Raycast(centerRay, out dist);
						Vector3 screenCenter = centerRay.GetPoint(dist);

						// Detect what side of the screen the target is behind.
						for(int i = 0; i < 4; i++) {
							Vector3 p1 = cornerPoints[i];
							Vector3 p2 = cornerPoints[(i + 1) % 4];
							Vector3 intersection;
							if(LineIntersectionPoint(p1, p2, screenCenter, targetPos, out intersection)) {
								if(PointInLineSegment(intersection, screenCenter, targetPos)) {
									screenPos = Game.instance.worldCamera.WorldToViewportPoint(intersection);
								}
							}
						}

						// Rotate the icon depending on where the target is.
						Vector3 dir;
						if(Game.instance.gameData.system.IsMinimapOpened) {
							// Camera Rotated
							dir = targetPos - screenCenter;
						}
						else {
							dir = targetPos - Game.instance.gameData.player.worldmap.position.Value; 
						}

						// FromToRotation turns the tracker's down direction toward the target. On
						// the frame the target leaves view the turn is tweened over 0.5 s, and
						// isRotating stops the per-frame direct rotation from overriding that
						// tween.
						if(wasInViewport) {
							trackerTransform.DOLocalRotate(Quaternion.FromToRotation(new Vector3(0f, -1f, 0f), dir).eulerAngles, 0.5f)
								.OnStart(() => isRotating = true)
								.OnComplete(() => isRotating = false);
						}
						else if(!isRotating) {
							trackerTransform.localRotation = Quaternion.FromToRotation(new Vector3(0f, -1f, 0f), dir);
						}
					}
					else {
						if(!wasInViewport) {
							// On the frame the target comes into view the tracker is rotated back
							// upright.
							trackerTransform.DOLocalRotate(new Vector3(0f, 0f, 0f), 0.5f);
						}

						// Hide the object tracker if told to do so.
						if(hideInView) {
							tracker.SetActive(false);
						}
					}
					wasInViewport = isInViewport;

					// Clamp the position of the marker to the screen depending on its state.
					Vector2 maxCanvas = canvasSize;
					if(!isInViewport) {
						// Off-screen markers use 75% of the canvas so they sit inset from the
						// edges. On a 1920-wide canvas, viewport x 1.0 maps to 720, which is the
						// clamp limit.
						maxCanvas = canvasSize * 0.75f;
					}
					Vector2 pos = new Vector2(maxCanvas.x * (screenPos.x - 0.5f), maxCanvas.y * (screenPos.y - 0.5f));
					pos.x = Mathf.Clamp(pos.x, maxCanvas.x * -0.5f, maxCanvas.x * 0.5f);
					// The vertical offset is added before clamping, so it can never push the
					// marker off the canvas.
					pos.y = Mathf.Clamp(pos.y + objectiveTrackerMinimapOffset, maxCanvas.y * -0.5f, maxCanvas.y * 0.5f);
					trackerTransform.anchoredPosition = pos;
				}, (GameObject tracker, RectTransform trackerTransform) => {
					tracker.SetActive(false);
				})
				.AddTo(subs);
		}

		/// <summary>
		/// Checks the trigger's runtime type in this order and publishes the matching action for
		/// the first match. KitCat and temple triggers enter or exit depending on the current
		/// scene, a catnap stores its position as the checkpoint first, and an altar opens the
		/// skill view only below the skill's maximum level.
		/// </summary>
		private void EnterTrigger(WorldMapTriggerEvent e) {
			GameStream gameStream = Game.gameStream;

			var messageTrigger = e.trigger as MessageTrigger;
			if(messageTrigger != null) {
				gameStream.Publish(new MessageEvent(){type = MessageEvent.EventType.INSPECTED, trigger = e.trigger});
				return;
			}

			var kitCatTrigger = e.trigger as KitCatTrigger;
			if(kitCatTrigger != null) {
				gameStream.Publish(new KitCatAction(){type = Game.instance.sceneManager.currentScene.type == SceneType.KitCat ? KitCatAction.ActionType.ExitScene : KitCatAction.ActionType.EnterScene});
				return;
			}

			var templeTrigger = e.trigger as ArcaneTempleTrigger;
			if(templeTrigger != null) {
				gameStream.Publish(new TempleAction(){type = Game.instance.sceneManager.currentScene.type == SceneType.Temple ? TempleAction.ActionType.ExitScene : TempleAction.ActionType.EnterScene, trigger = templeTrigger});
				return;
			}

			var townTrigger = e.trigger as TownTrigger;
			if(townTrigger != null) {
				gameStream.Publish(new TownAction(){type = TownAction.ActionType.ENTER, townId = townTrigger.townId});
				return;
			}

			var caveTrigger = e.trigger as CaveTrigger;
			if(caveTrigger != null) {
				gameStream.Publish(new CaveAction(){type = CaveAction.ActionType.ENTER, caveId = caveTrigger.caveId});
				return;
			}

			var caveExitTrigger = e.trigger as CaveExitTrigger;
			if(caveExitTrigger != null) {
				gameStream.Publish(new CaveAction(){type = CaveAction.ActionType.EXIT});
				return;
			}

			var chestTrigger = e.trigger as ChestTrigger;
			if(chestTrigger != null) {
				gameStream.Publish(new ChestAction(){type = ChestAction.ActionType.INSPECT, trigger = chestTrigger});
				return;
			}

			var catnapTrigger = e.trigger as CatnapTrigger;
			if(catnapTrigger != null) {
				// Set as latest checkpoint.
				Game.instance.gameData.player.worldmap.lastCheckpoint.Value = catnapTrigger.transform.position;
				gameStream.Publish(new PlayerAction(){type = PlayerAction.ActionType.CATNAP});
				return;
			}

			var arcaneAltarTrigger = e.trigger as ArcaneAltarTrigger;
			if(arcaneAltarTrigger != null) {
				Skill skill = Game.instance.skillManager.GetSkill(arcaneAltarTrigger.skillId);
				if(skill.level < skill.data.maxLevel)
					gameStream.Publish(new SkillAction(){type = SkillAction.ActionType.VIEW, skill = skill});
				return;
			}

			var endSceneExitTrigger = e.trigger as MewGameEndExitTrigger;
			if(endSceneExitTrigger != null) {
				Game.gameStream.Publish(new MewGameEvent(){type = MewGameEvent.EventType.ExitEndScene});
				return;
			}

			// Reached only when the trigger matches none of the types above.
			Debug.LogError("WorldMapHUD -  to enter trigger no known trigger type!");
		}

		private void Reset() {
			// Clearing subs ends every tracker loop; the pool reset then deactivates the trackers
			// and the level-stats popup is hidden.
			subs.Clear();
			objectiveTrackerPool.Reset();
			m_LevelStatsGroup.alpha = 0f;
		}

		private void LateReset() {
			// Brings back the buttons after a reset; flying appears only if it is unlocked.
			m_MinimapButton.gameObject.SetActive(true);
			m_FlyingButton.gameObject.SetActive(Game.instance.IsUnlocked(Unlockables.Flying));
			m_InventoryButton.gameObject.SetActive(true);
		}

		private void WorldButton_OnButtonPress() {
		}

		private void SetupDevEvents() {
			GameStream gameStream = Game.gameStream;
			gameStream.EventsOfType<DevAction>().Where(a => a.type == DevAction.ActionType.OPEN_MINIMAP).Subscribe(a => {
				FadeOut(m_CombatStatsGroup);
			});
			gameStream.EventsOfType<DevAction>().Where(a => a.type == DevAction.ActionType.CLOSED_MINIMAP).Subscribe(a => {
				FadeIn(m_CombatStatsGroup);
			});
		}
	}
}
