/*
 * Sets up the overworld when the scene activates, through subscriptions to the shared game event
 * stream. On the first SCENE_ACTIVATED it switches input and audio, restores a saved game if there
 * is one, and pans the world camera in, keeping the minimap and inventory locked until the
 * player's wake animation ends. A separate handler starts the first main quest for new games after
 * that same animation. Every subscription is collected in subs, which a RESET system event
 * disposes.
 */
using UnityEngine;
using UniRx;
using TMPro;
using System;
using DG.Tweening;

public class MainWorldMap : MonoBehaviour {

	private CompositeDisposable subs = new CompositeDisposable();

	public GameObject tileMapContainer;

	public float cameraStartZ = -6f;
	public float cameraEndZ = -3.5f;
	public float cameraPanDuration = 3f;
    
	void Start () 
	{
        // Waits for the first ENTER trigger event, but for at most 0.15 s; either way the stream
        // completes, and its completion handler publishes EXIT.
        Game.gameStream.EventsOfType<WorldMapTriggerEvent>().Where(e2=> e2.type == WorldMapTriggerEvent.EventType.ENTER).Take(1).Take(TimeSpan.FromSeconds(0.15f)).Subscribe(e2 => 
        {
			// EMPTY
        }, () =>  
        {
			Game.gameStream.Publish(new WorldMapTriggerEvent() { type = WorldMapTriggerEvent.EventType.EXIT });
        }).AddTo(subs);
        
		// Ensure this only happens once
		Game.gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED).Take(1).Subscribe(e => {

            Game.instance.input.SetInputState(InputHandler.InputState.Worldmap);
            
			Game.instance.audioManager.PlayMusic(SoundEffect.OverworldMusic2);
			Game.instance.audioManager.PlayAmbience(SoundEffect.OverworldAmbience);

			// The save is reloaded first, so the teleport uses the restored worldmap position and
			// the quest reload sees the restored state.
			if (Game.instance.saveManager.IsSavedGame) {
				Game.instance.saveManager.ReloadSave();
				Game.instance.player.TeleportTo(Game.instance.gameData.player.worldmap.position.Value);
        		Game.instance.questManager.ReloadQuest();

			}
			
			Game.instance.gameData.system.GameStarted = true;

			// ProCamera2D is disabled for the pan and re-enabled in OnComplete; with the default
			// values the camera moves from Z -6 to -3.5 over 3 s.
			Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.enabled = false;

			Game.instance.worldCamera.transform.SetLocalZ(cameraStartZ);
			
			Game.instance.player.SetAnimation();

			Game.instance.worldCamera.transform
			          .DOLocalMoveZ(cameraEndZ, cameraPanDuration)
			          .OnStart(()=> {
								Game.gameStream.Publish(new SystemEvent() {type = SystemEvent.EventType.MODAL_WINDOW_OPENED});
						  })
						  .OnComplete(()=> {
								Com.LuisPedroFonseca.ProCamera2D.ProCamera2D.Instance.enabled = true;

								Game.instance.player.PlayAnimation();

								Game.gameStream.Publish(new SystemEvent() {type = SystemEvent.EventType.MODAL_WINDOW_CLOSED});
								// Minimap and inventory stay locked from the end of the pan until
								// WAKE_ANIM_END, and each change is followed by UPDATE_WORLD_UI.
								Game.instance.gameData.system.CanOpenMinimap = false;
								Game.instance.gameData.system.CanOpenInventory = false;
								Game.gameStream.Publish(new SystemEvent() {type = SystemEvent.EventType.UPDATE_WORLD_UI});
							
								Game.gameStream.EventsOfType<PlayerEvent>().Where(e2 => e2.type == PlayerEvent.EventType.WAKE_ANIM_END).Take(1).Subscribe(e2 =>
								{
									Game.instance.gameData.system.CanOpenMinimap = true;
									Game.instance.gameData.system.CanOpenInventory = true;
									Game.gameStream.Publish(new SystemEvent() {type = SystemEvent.EventType.UPDATE_WORLD_UI});

									if (Game.instance.saveManager.IsSavedGame) {
										Game.instance.questManager.RestartQuest();
										// A restored game with the mew flag, on a main quest whose
										// id starts with MainQuest_012 and whose index is 19,
										// publishes QUESTLINE_COMPLETE right away.
										if (Game.instance.gameData.mew.isMewGame && StringUtils.StartsWith(Game.instance.gameData.player.quest.currentMainQuest.id, "MainQuest_012") && Game.instance.gameData.player.quest.currentMainQuest.index == 19) {
											Game.gameStream.Publish(new QuestEvent() { type=QuestEvent.EventType.QUESTLINE_COMPLETE });
										}
									}
								}).AddTo(subs);
						  });
			
			// Published as soon as the tween is created, without waiting for the pan to finish.
			Game.gameStream.Publish(new SaveEvent() {type = SaveEvent.EventType.UPDATE_SAVE});

		}).AddTo(subs);
        
        Game.gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED && Game.instance.sceneManager.currentScene.type == SceneType.Overworld).Take(1).Subscribe(e => {
			if (!Game.instance.saveManager.IsSavedGame) {
				Game.gameStream.EventsOfType<PlayerEvent>().Where(se => se.type == PlayerEvent.EventType.WAKE_ANIM_END).Take(1).Subscribe(se => { 
					// A non-empty questId on the activation event picks the starting quest;
					// otherwise the first quest id depends on the mew flag.
					bool newStart = !String.IsNullOrEmpty(e.info.questId);
					if (newStart == true) {
						Game.instance.gameData.player.quest.currentMainQuest = Game.instance.questManager.GetQuest(e.info.questId);
						Game.instance.gameData.player.quest.currentMainQuest.Start();
						
					} else {
						string firstQuestID = null;

						firstQuestID = "MainQuest_001_PC";
						
						if (Game.instance.gameData.mew.isMewGame) {
							firstQuestID = "MainQuest_001_Mew";
						}

						Game.instance.gameData.player.quest.currentMainQuest = Game.instance.questManager.GetQuest(firstQuestID);
						Game.instance.gameData.player.quest.currentMainQuest.Start();
					}
				}).AddTo(subs);					
			}
		}).AddTo(subs);
        
        Game.gameStream.EventsOfType<SystemEvent>().Where(e => e.type == SystemEvent.EventType.RESET).Subscribe(e =>
        {
            // Disposing subs cancels every subscription above, including nested ones that are
            // still waiting; this handler lives for the GameObject's lifetime through AddTo(this).
            subs.Dispose();
        }).AddTo(this);

	}
}
