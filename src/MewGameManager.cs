/*
 * Owns mew-game state: starting a run with a set of modifier flags, tracking lives and play time,
 * and ending the run. Start subscribes to player, quest and scene events: NineLives deaths use up
 * lives, finishing a questline ends a mew game or unlocks the mode, and entering the overworld
 * starts a real-time clock written to game data each second. Modifier flags are tested as bit
 * masks, and icon, name and description arrays are indexed by a flag's bit position. The reward
 * chosen depends on how many reward-bearing modifiers are set.
 */
using System;
using CatQuest.Data.Static;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class MewGameManager : MonoBehaviour {
	[SerializeField]
	Sprite[] modifierIcons;
	[SerializeField]
	string[] modifierNameKeys;
	[SerializeField]
	string[] modifierDescKeys;
	[SerializeField]
	[Range( 1, 99 )]
	int rewardItemLevel = 1;

	#region Timer
	bool isTimerStarted;
	float timeStarted;
	float timePlayed;
	#endregion

	#region Properties
	/// <summary>
	/// Resolves through the Game singleton, so it needs Game.instance to have its mewManager
	/// assigned.
	/// </summary>
	public static MewGameManager Instance {
		get {
			return Game.instance.mewManager;
		}
	}

	public int RewardItemLevel {
		get {
			return rewardItemLevel;
		}
	}
	#endregion

	#region Unity methods
	private void Start() {
		Game.gameStream.EventsOfType<PlayerEvent>()
			.Where( e => IsModifierActive( MewGameModifiers.NineLives ) )
			.Where( e => e.type == PlayerEvent.EventType.DIE )
			.Subscribe( e => {
				// Lives are only spent when the player really is dead at the moment of the DIE
				// event.
				if ( !Game.instance.player.IsDead ) {
					return;
				}
				Game.instance.gameData.mew.livesLeft.Value--;
				Game.gameStream.Publish( new SaveEvent {
					type = SaveEvent.EventType.FORCE_PLAYER_PROGRESS
				} );
			} );

		Game.gameStream.EventsOfType<PlayerEvent>()
			.Where( e => IsModifierActive( MewGameModifiers.NineLives ) )
			.Where( e => e.type == PlayerEvent.EventType.DIED )
			.Subscribe( e => {
				// Waits for the next panel to hide, which presumably follows the death screen,
				// before checking lives; at zero or below, the run ends as a failure.
				Game.gameStream.EventsOfType<PanelSystemEvent>()
					.Where( e2 => e2.type == PanelSystemEvent.EventType.HIDDEN )
					.Take( 1 )
					.Subscribe( e2 => {
						if ( Game.instance.gameData.mew.livesLeft.Value <= 0 ) {
							Game.instance.playerManager.Reset();
							Game.instance.player.Reset();
							EndMewGame( false );
						}
					} );
			} );

		Game.gameStream.EventsOfType<QuestEvent>()
			.Where( e => e.type == QuestEvent.EventType.QUESTLINE_COMPLETE )
			.Subscribe( e => {
				// Outside a mew game, the first questline completion shows a two-line unlock
				// notice and unlocks the mode; later completions do nothing here.
				if ( Game.instance.gameData.mew.isMewGame ) {
					EndMewGame( true );
				}
				else if ( !Game.instance.gameData.mew.isUnlocked.Value ) {
					MMessageBlock block = new MMessageBlock {
						lines = new LocalizedString[] {
							new LocalizedString( LocalizationManager.instance.GetString( StringKey.MEW_UNLOCKED ) ),
							new LocalizedString( LocalizationManager.instance.GetString( StringKey.MEW_MAINMENU_NOTICE ) )
						}
					};
					Game.gameStream.Publish( new MessageEvent() {
						type = MessageEvent.EventType.SHOW_MESSAGE,
						block = block
					} );
					Game.instance.gameData.mew.isFirstUnlocked = false;
					Game.instance.UnlockMewGame();
				}
			} );

		Game.gameStream.EventsOfType<SystemEvent>()
			.Where( e => Game.instance.gameData.mew.isMewGame )
			.Where( e => e.type == SystemEvent.EventType.SCENE_ACTIVATED
				&& Game.instance.sceneManager.currentScene.type == SceneType.Overworld )
			.Subscribe( e => {
				// Play time resumes from the saved total: the elapsed real time since this moment
				// is added to timePlayed.
				isTimerStarted = true;
				timeStarted = Time.realtimeSinceStartup;
				timePlayed = Game.instance.gameData.mew.timePlayed.Value;
			} );

		// Each tick rewrites the total rather than adding to it, so a base of 120 s started at
		// realtime 50 s reads 150 s at realtime 80 s.
		Observable.Interval( TimeSpan.FromSeconds( 1 ), Scheduler.MainThreadIgnoreTimeScale )
			.Where( e => isTimerStarted )
			.Subscribe( e => {
				Game.instance.gameData.mew.timePlayed.Value = timePlayed + ( Time.realtimeSinceStartup - timeStarted );
			} );
	}
	#endregion

	#region Public Methods
	/// <summary>
	/// Resets and initializes save data for the mew game before setting the run flags; the
	/// FurryArmored and NineLives steps below then adjust that fresh state.
	/// </summary>
	public void StartMewGame( MewGameModifiers modifiers ) {
		Game.instance.saveManager.Reset();

		// Init via SaveManager
		Game.instance.saveManager.InitMewGame( modifiers );

		// Purposely don't save game here
		Game.instance.gameData.mew.isMewGame = true;
		Game.instance.gameData.mew.modifiers = modifiers;

		if ( IsModifierEnabled( modifiers, MewGameModifiers.FurryArmored ) ) {
			// FurryArmored carries over progress from the normal save file; if loading fails, the
			// save manager is reset again.
			SaveUtil.Load( SaveManager.SAVE_FILE_NAME, so => {
				// LevelOne keeps the fresh starting level instead of the saved one.
				if ( !IsModifierEnabled( modifiers, MewGameModifiers.LevelOne ) ) {
					Game.instance.gameData.player.progression.lastLevel = so.level;
					Game.instance.gameData.player.progression.level.Value = so.level;
				}
				// Reset gear
				for ( byte i = 0; i < ( int ) EquipData.PartType.Max; i++ ) {
					Game.instance.equipmentManager.UnEquip( ( EquipData.PartType ) i );
				}
				Game.instance.gameData.player.equipment.obtained.Clear();

				// Restore gear unless Naked Cat
				if ( !IsModifierEnabled( modifiers, MewGameModifiers.NakedCat ) ) {
					// Save equipment from save file
					foreach ( EquipmentSaveObject esave in so.equipmentObtained ) {
						Equipment e = new Equipment( esave.id, esave.level );
						Game.instance.gameData.player.equipment.obtained.Add( esave.id, e );
					}
					// equipmentEquipped is indexed by part type; -1 marks an empty slot.
					for ( int i = 0; i < so.equipmentEquipped.Length; i++ ) {
						int eId = so.equipmentEquipped[i];
						if ( eId != -1 ) {
							Game.instance.equipmentManager.Equip( eId, ( EquipData.PartType ) i );
						}
					}
				}

				// Refills health, mana and defence to their maxima after level and gear may have
				// changed them.
				Game.instance.gameData.player.combat.currentHealth.Value = Game.instance.gameData.player.combat.hp.Value;
				Game.instance.gameData.player.combat.currentMana.Value = Game.instance.gameData.player.combat.maxMana.Value;
				Game.instance.gameData.player.combat.currentDefence.Value = Game.instance.gameData.player.combat.defence.Value;
			}, err => {
				// No save game found, reset here.
				Game.instance.saveManager.Reset();
			} );
		}

		// Init misc stats
		if ( IsModifierEnabled( modifiers, MewGameModifiers.NineLives ) ) {
			Game.instance.gameData.mew.livesLeft.Value = Game.instance.staticGameData.values.mewGameConfig.numberOfLives;
		}
	}

	/// <summary>
	/// Records success before entering the end subscene, whose setup reads isComplete; stopping the
	/// timer freezes timePlayed at its last tick.
	/// </summary>
	public void EndMewGame( bool success ) {
		Game.instance.gameData.mew.isComplete.Value = success;
		Game.instance.worldmapManager.EnterSubscene( GardaroConstants.MewGameEnd, null );
		Game.instance.audioManager.PlayEffect( SoundEffect.Teleport );
		isTimerStarted = false;
	}

	/// <summary>
	/// Clears every mew-game field and the timer, returning to a non-mew state with no modifiers.
	/// </summary>
	public void LateReset() {
		Game.instance.gameData.mew.isMewGame = false;
		Game.instance.gameData.mew.modifiers = MewGameModifiers.None;
		Game.instance.gameData.mew.livesLeft.Value = 0;
		Game.instance.gameData.mew.timePlayed.Value = 0;
		Game.instance.gameData.mew.isComplete.Value = false;
		isTimerStarted = false;
		timeStarted = 0;
		timePlayed = 0;
	}

	/// <summary>
	/// Always false outside a mew game; otherwise true only if every bit of mod is set in the
	/// stored modifiers.
	/// </summary>
	public bool IsModifierActive( MewGameModifiers mod ) {
		if ( !Game.instance.gameData.mew.isMewGame ) {
			return false;
		}
		return ( Game.instance.gameData.mew.modifiers & mod ) == mod;
	}

	/// <summary>
	/// True when all bits of flag are set in mod, e.g. LevelOne|NakedCat with flag NakedCat gives
	/// true; a flag of zero always gives true.
	/// </summary>
	public bool IsModifierEnabled( MewGameModifiers mod, MewGameModifiers flag ) {
		return ( mod & flag ) == flag;
	}

	public void EnableModifier( MewGameModifiers mod ) {
		Game.instance.gameData.mew.modifiers |= mod;
	}

	public void DisableModifier( MewGameModifiers mod ) {
		Game.instance.gameData.mew.modifiers &= ~mod;
	}

	public Sprite GetModifierIcon( MewGameModifiers mod ) {
		// The index is the bit position of a single-flag value, e.g. 8 gives index 3; the same
		// mapping is used for names and descriptions.
		int i = ( int ) Mathf.Log( ( int ) mod, 2 );
		return modifierIcons[i];
	}

	public string GetModifierName( MewGameModifiers mod ) {
		int i = ( int ) Mathf.Log( ( int ) mod, 2 );
		return LocalizationManager.instance.GetString( modifierNameKeys[i] );
	}

	public string GetModifierDesc( MewGameModifiers mod ) {
		int i = ( int ) Mathf.Log( ( int ) mod, 2 );
		return LocalizationManager.instance.GetString( modifierDescKeys[i] );
	}

	public void GetReward( MewGameModifiers modifiers, ref Sprite sprite, ref string name ) {
		int count = GetNumberOfModifiersWithReward( modifiers );
		int eid = -1;
		// One rewarded modifier gives equipment id 72, two give 71, any other count, zero
		// included, gives 70.
		if ( count == 1 ) {
			eid = 72;
		}
		else if ( count == 2 ) {
			eid = 71;
		}
		else {
			eid = 70;
		}
		EquipData data = EquipData.Get( eid );
		sprite = SpriteLoader.Get( "Sprites/player", data.GetFirstSpriteName() );
		name = data.name;
	}

	public int GetNumberOfEnabledModifiers( MewGameModifiers modifiers ) {
		// Log2 of 31 is about 4.95, truncated to 4, so bits 0 to 4 are checked: five possible
		// modifiers.
		int highest = ( int ) Mathf.Log( 31, 2 );
		int count = 0;
		for ( int i = 0; i <= highest; i++ ) {
			if ( IsModifierEnabled( modifiers, ( MewGameModifiers ) ( 1 << i ) ) ) {
				count++;
			}
		}
		return count;
	}

	/// <summary>
	/// FurryArmored is the one checked flag not counted here, so the result ranges from 0 to 4.
	/// </summary>
	public int GetNumberOfModifiersWithReward( MewGameModifiers modifiers ) {
		int count = 0;
		if ( IsModifierEnabled( modifiers, MewGameModifiers.LevelOne ) ) {
			count++;
		}
		if ( IsModifierEnabled( modifiers, MewGameModifiers.NakedCat ) ) {
			count++;
		}
		if ( IsModifierEnabled( modifiers, MewGameModifiers.NineLives ) ) {
			count++;
		}
		if ( IsModifierEnabled( modifiers, MewGameModifiers.StrongerEnemies ) ) {
			count++;
		}
		return count;
	}
	#endregion
}
