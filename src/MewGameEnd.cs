/*
 * Runs the end scene of a mew game: decides which reward chest, if any, to show and when the exit
 * opens, then reacts to game-stream events. On the first scene activation it returns the player,
 * input, save data and music to normal play. Taking the reward pays gold and experience scaled by
 * the rewarded-modifier count and deletes the mew save. Using the exit returns to the title
 * screen. All subscriptions are disposed with this component.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

public class MewGameEnd : MonoBehaviour {
	[SerializeField]
	ChestTrigger armorChest;
	[SerializeField]
	ChestTrigger weaponChest;
	[SerializeField]
	ChestTrigger helmChest;
	[SerializeField]
	SpriteRenderer exitSprite;
	[SerializeField]
	GameTrigger exitTrigger;

	void Start() {
		// An unfinished run, or one with FurryArmored set, earns nothing, whatever other modifiers
		// were chosen.
		bool noRewards = !Game.instance.gameData.mew.isComplete.Value
			|| MewGameManager.Instance.IsModifierEnabled( Game.instance.gameData.mew.modifiers, MewGameModifiers.FurryArmored );
		int numRewardedModifiers = MewGameManager.Instance.GetNumberOfModifiersWithReward( Game.instance.gameData.mew.modifiers );
		// Exactly one chest shows per rewarded run: one rewarded modifier gives the armor chest,
		// two the weapon chest, three or more the helm chest.
		armorChest.gameObject.SetActive( !noRewards && numRewardedModifiers == 1 );
		weaponChest.gameObject.SetActive( !noRewards && numRewardedModifiers == 2 );
		helmChest.gameObject.SetActive( !noRewards && numRewardedModifiers >= 3 );

		// With no chest, the exit is visible and usable at once; otherwise it stays hidden until a
		// chest animation ends.
		exitSprite.SetAlpha( noRewards || numRewardedModifiers == 0 ? 1 : 0 );
		exitTrigger.gameObject.SetActive( noRewards || numRewardedModifiers == 0 );

		// Fades the exit in over half a second and enables its trigger once a chest finishes
		// animating.
		Game.gameStream.EventsOfType<ChestEvent>()
			.Where( e => e.type == ChestEvent.EventType.ANIM_END )
			.Subscribe( e => {
				exitSprite.DOFade( 1f, .5f );
				exitTrigger.gameObject.SetActive( true );
			} )
			.AddTo( this );

		Game.gameStream.EventsOfType<MewGameEvent>()
			.Where( e => e.type == MewGameEvent.EventType.ExitEndScene )
			.Subscribe( e => {
				Game.instance.Reset();
				// LateReset runs from the progress callback once loading reaches 0.9, so it
				// happens before the loading manager's done step.
				Game.instance.sceneManager.ChangeScene( "Title", null, f => {
					// Trigger late reset before done function is called by loading scene manager.
					if ( f >= 0.9f ) {
						Game.instance.LateReset( ignoreAudioReset: false );
					}
				} );
				Game.instance.audioManager.PlayEffect( SoundEffect.Teleport );
				// Removing the mew save here means the finished run cannot be loaded again.
				SaveUtil.Delete( SaveManager.MEW_SAVE_FILE_NAME );
			} )
			.AddTo( this );

		// Take(1) limits this restore to the first scene activation after the end scene starts.
		Game.gameStream.EventsOfType<SystemEvent>()
			.Where( e => e.type == SystemEvent.EventType.SCENE_ACTIVATED )
			.Take( 1 )
			.Subscribe( e => {
				// Reset player
				Game.instance.playerManager.Reset();
				Game.instance.player.Reset();

				// Reset mew game
				Game.instance.gameData.mew.isMewGame = false;
				// GameStarted is held false while player, input and saves are swapped, then set
				// true again at the end of the handler.
				Game.instance.gameData.system.GameStarted = false;
				Game.instance.input.SetInputState( InputHandler.InputState.Worldmap );
				Game.gameStream.Publish( new MewGameEvent { type = MewGameEvent.EventType.EnterEndScene } );

				// Revert save data to normal save
				Game.instance.saveManager.Reset();
				// Reloads the normal save only if one exists; otherwise the data stays as the save
				// manager's reset left it.
				if ( Game.instance.saveManager.HasSavedGame() ) {
					Game.instance.saveManager.LoadSavedGame( SaveManager.SAVE_FILE_NAME );
				}

				if ( Game.instance.gameData.mew.isComplete.Value ) {
					Game.instance.audioManager.PlayMusic( SoundEffect.VictoryMusic );
				}
				else {
					Game.instance.audioManager.PlayMusic( SoundEffect.SubsceneAmbience );
				}

				Game.instance.gameData.system.GameStarted = true;
			} )
			.AddTo( this );

		Game.gameStream.EventsOfType<RewardEvent>()
			.Where( e => e.type == RewardEvent.EventType.GAVE_ITEMS )
			.Subscribe( e => {
				// numRewardedModifiers is the value captured in Start; with a gold-per-mod of 100
				// and three rewarded modifiers, the player gets 300 gold.
				int gold = Game.instance.staticGameData.values.mewGameConfig.goldRewardPerMod * numRewardedModifiers;
				int exp = Game.instance.staticGameData.values.mewGameConfig.expRewardPerMod * numRewardedModifiers;
				Game.gameStream.Publish( new MewGameEvent {
					type = MewGameEvent.EventType.RewardTaken,
					gold = gold,
					exp = exp
				} );
				Game.instance.gameData.player.currency.gold.Value += gold;
				Game.instance.gameData.player.progression.xp.Value += exp;
				SaveUtil.Delete( SaveManager.MEW_SAVE_FILE_NAME );
				// Forces a save that includes the cloud save but not a checkpoint, so the payout
				// persists.
				Game.gameStream.Publish( new SaveEvent {
					type = SaveEvent.EventType.FORCE,
					forceIncludeCheckpoint = false,
					forceIncludeCloudSave = true
				} );
			} )
			.AddTo( this );
	}

	/// <summary>
	/// Lets listeners know the end scene is going away.
	/// </summary>
	private void OnDestroy() {
		Game.gameStream.Publish( new MewGameEvent { type = MewGameEvent.EventType.DestroyEndScene } );
	}
}
