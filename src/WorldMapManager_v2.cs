/*
 * Runs the overworld map: Awake builds cave and chest lookups from a static XML database, and
 * Start wires reactive subscriptions on the shared game event stream for scene activation, caves,
 * the temple, the KitCat subscene and message monuments. Entering a subscene saves the player's
 * map position and pushes a scene. Exiting pops the scene and teleports the player back to that
 * saved position. When the overworld activates, InitMetaMarkers attaches marker objects to the
 * scene's triggers once and keeps them in step with the save collections of visited monuments,
 * completed caves, collected chests and obtained skills. After Reset, the next overworld
 * activation builds the markers again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using NaughtyAttributes;
using UI;
using UnityEngine;
using UniRx;

public class WorldMapManager_v2 : MonoBehaviour
{
	/// <summary>
	/// Grid from the saved world data; it follows the player's position, is initialized on each
	/// scene activation and is reset on deactivation.
	/// </summary>
	private WorldGrid grid;
	private GameStream stream;

	// meta markers
	[SerializeField] private GameObject metaMarkerPrefab;
	[SerializeField] private GameObject questMetaMarkerPrefab;
	[SerializeField] private GameObject infoMetaMarkerPrefab;
	[SerializeField] private GameObject caveMetaMarkerPrefab;

	/// <summary>
	/// Tracked monument, cave and temple triggers keyed by triggerId, filled only by
	/// InitMetaMarkers; the marker observers search this map to find which marker to update.
	/// </summary>
	private Dictionary<string, GameTrigger> metaTriggers = new Dictionary<string, GameTrigger>();
	private bool IsMetaMarkersInit;
	/// <summary>
	/// Owns the marker subscriptions and the per-visit subscriptions, so Reset can dispose them
	/// together.
	/// </summary>
	private CompositeDisposable subs = new CompositeDisposable();
	
	// cave info
	private Dictionary<string, StaticCaveData.CaveData> caveToChestMap = new Dictionary<string, StaticCaveData.CaveData>();
	/// <summary>
	/// Reverse lookup from chest id to the id of the cave that lists it, used to find which cave
	/// marker to refresh when a chest opens.
	/// </summary>
	private Dictionary<string, string> chestToCaveMap = new Dictionary<string, string>();

	private void Awake()
	{
		grid = Game.instance.gameData.world.grid;
		stream = Game.gameStream;
		// Fills both lookups: cave id to its full cave data, and each chest id to its cave id.
		// Dictionary.Add throws if a cave id repeats or if one chest id is listed under two caves,
		// so those ids must be unique in the data.
		StaticCaveData staticCaveData = XMLUtils.LoadFromText<StaticCaveData>((Resources.Load<TextAsset>("Database/Caves")).text);
		for(int i = 0; i < staticCaveData.caves.Length; i++)
		{
			var cave = staticCaveData.caves[i];
			caveToChestMap.Add(cave.id, cave);
			for(int j = 0; j < cave.chests.Length; j++)
			{
				var chest = cave.chests[j];
				chestToCaveMap.Add(chest, cave.id);
			}
		}
	}

	/// <summary>
	/// The subscriptions made directly here are not added to subs, so Reset leaves them active;
	/// only the marker subscriptions and the per-visit ones created inside these handlers are
	/// disposed by it.
	/// </summary>
	private void Start()
	{
		// Player
		Game.instance.gameData.player.worldmap.position.Subscribe(v =>
		{
			grid.UpdatePlayerPosition(v);
		});
		
		// Scenes
		var sceneEvents =
			stream.EventsOfType<SystemEvent>();
		
		sceneEvents
			.Where(e => e.type == SystemEvent.EventType.SCENE_INFO_LOADED)
			.Subscribe(OnSceneInfoLoaded);
		
		sceneEvents
			.Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
			.Subscribe(OnSceneActivated);
		
		sceneEvents
			.Where(e => e.type == SystemEvent.EventType.SCENE_DEACTIVATED)
			.Subscribe(OnSceneDeactivated);

		InitCaves();
		InitTemple();
		InitKitCat();
		InitMessageTriggers(); //start stream for message/monument interactions
	}

	private void OnSceneInfoLoaded(SystemEvent e)
	{
		
	}

	private void OnSceneActivated(SystemEvent e)
	{
		// Known scene types take their background from the static colour values; any other type
		// uses the colour stored on the activated scene's SceneInfo.
		switch (Game.instance.sceneManager.currentScene.type)
		{
			// The rest default to whatever colour is in the SceneInfo.
			case SceneType.Overworld:
				Game.instance.worldCamera.backgroundColor = Game.instance.staticGameData.values.colors.overworldBackgroundColor;
				break;
			case SceneType.Cave:
				Game.instance.worldCamera.backgroundColor = Game.instance.staticGameData.values.colors.caveBackgroundColor;
				break;
			case SceneType.Dungeon:
				Game.instance.worldCamera.backgroundColor = Game.instance.staticGameData.values.colors.dungeonBackgroundColor;
				break;
			case SceneType.IceCave:
				Game.instance.worldCamera.backgroundColor = Game.instance.staticGameData.values.colors.iceCaveBackgroundColor;
				break;
			case SceneType.KitCat:
				Game.instance.worldCamera.backgroundColor = Game.instance.staticGameData.values.colors.kitsBackgroundColor;
				break;
			case SceneType.Temple:
				Game.instance.worldCamera.backgroundColor = Game.instance.staticGameData.values.colors.arcaneTempleBackgroundColor;
				break;
			default:
				Game.instance.worldCamera.backgroundColor = e.info.backgroundColor;
				break;
		}
		
		// set initial starting BEFORE the position is initialized
		if (Game.instance.sceneManager.currentScene.type == SceneType.Overworld &&
		    Game.instance.gameData.player.worldmap.lastCheckpoint.Value == Vector3.zero)
		{
			// A zero checkpoint is treated as never set, so on the first overworld activation both
			// the checkpoint and the current map position start at the scene's starting point.
			Game.instance.gameData.player.worldmap.lastCheckpoint.Value = e.info.playerStartingPoint.transform.position;
			Game.instance.gameData.player.worldmap.position.Value = e.info.playerStartingPoint.transform.position;
		}
		
		// Outside the overworld the player is first placed at the subscene's starting point; in
		// the overworld the markers are built instead, which happens only once until Reset clears
		// the flag.
		if (Game.instance.sceneManager.currentScene.type != SceneType.Overworld)
		{
			Game.instance.player.TeleportTo(e.info.playerStartingPoint.transform.position);
		}
		else
		{
			InitMetaMarkers(e.info);
		}

		// The final placement and the grid initialization both use the stored map position, which
		// the checkpoint branch above may just have set.
		Game.instance.player.TeleportTo(Game.instance.gameData.player.worldmap.position.Value);
		grid.Init(Game.instance.gameData.player.worldmap.position.Value);
		
		stream.Publish(new WorldMapTriggerEvent 
		{
			type = WorldMapTriggerEvent.EventType.EXIT 
		});
	}

	private void OnSceneDeactivated(SystemEvent e)
	{
		grid.Reset();
	}

	private void DrawDebugGrid()
	{
		grid.DrawDebugGrid();
	}

	//This method initializes the stream for the Message Trigger Monuments
	private void InitMessageTriggers()
	{
		// When a message trigger is inspected, this picks which sequence of logic blocks to play,
		// then advances through it one block per completion event.
		stream.EventsOfType<MessageEvent>()
			.Where(e => e.type == MessageEvent.EventType.INSPECTED)
			.Subscribe(e => {
				
				MessageTrigger trigger = e.trigger as MessageTrigger;
				LogicBlock[] sequence = trigger.data.defaultSequence;
				// Conditions are checked in order. The last condition in the leading run of
				// completed quests wins, and the first incomplete quest stops the search. Example:
				// quests A complete, B incomplete, C complete give A's sequence; if A is
				// incomplete, the default sequence stays.
				if (trigger.data.conditions != null)
				{
					foreach (StaticMessageData.Sequence condition in trigger.data.conditions)
					{
						if (Game.instance.questManager.GetQuest(condition.questId).isComplete)
						{
							sequence = condition.sequence;
						}
						else
						{
							break;
						}
					}
				}
				
				// Shared by the listener below and the first Start call; it holds the position of
				// the block that is currently running.
				int index = 0;

				// This listener is subscribed before the first block starts at the end of the
				// handler, so a block that completes at once is still seen.
				stream.EventsOfType<MessageEvent>()
					.Where(e2 => e2.type == MessageEvent.EventType.MESSAGE_COMPLETED ||
					             e2.type == MessageEvent.EventType.DIALOG_COMPLETED ||
					             e2.type == MessageEvent.EventType.GALLERY_COMPLETED)
					.TakeWhile(e2 => index < sequence.Length - 1)
					.Subscribe(e2 => {
						index += 1;
						sequence[index].Start();
					}, () => {
						// give score if it's a monument
						if (trigger.metaType == MetaType.Monument)
						{
							var monumentsVisited = Game.instance.gameData.player.meta.monumentsVisited;
							// A monument is recorded only once per visit list; the Add also fires
							// the monumentsVisited add observer in InitMetaMarkers, which fades
							// out that monument's marker.
							if (!CollectionData.Contains(ref monumentsVisited, trigger.triggerId))
							{
								monumentsVisited.Add(new CollectionData
								{
									id = trigger.triggerId,
									timestamp = DateTime.Now
								});
								Game.gameStream.Publish(new SaveEvent
								{
									type = SaveEvent.EventType.MONUMENT_VISITED
								});
							}
						}
						
						// COMPLETED is published whenever a sequence finishes, for monuments and
						// other message triggers alike.
						stream.Publish(new MessageEvent { type = MessageEvent.EventType.COMPLETED, trigger = trigger});
					})
					.AddTo(subs); 
				
				sequence[index].Start();
			});
	}

	private void InitCaves ()
	{
		var enter = stream.EventsOfType<CaveEvent>()
			.Where(e => e.type == CaveEvent.EventType.ENTERED);
		var exited = stream.EventsOfType<CaveEvent>()
			.Where(e => e.type == CaveEvent.EventType.EXITED);
		
		var enterAction = stream.EventsOfType<CaveAction>()
			.Where(a => a.type == CaveAction.ActionType.ENTER);
			
		var exitAction = stream.EventsOfType<CaveAction>()
			.Where(a => a.type == CaveAction.ActionType.EXIT);
		
		enterAction.Subscribe(enter =>
		{
			// ENTERED is published only after the cave scene push has completed.
			EnterSubscene(enter.caveId, () => {
				stream.Publish(new CaveEvent {type = CaveEvent.EventType.ENTERED, caveId = enter.caveId});
			});

			// For each entry, one exit listener lasts until the player dies or the cave reports
			// EXITED. The EXITED published below ends it, so each entry handles at most one exit.
			exitAction.TakeUntil(stream.EventsOfType<PlayerEvent>().Where(pe => pe.type == PlayerEvent.EventType.DIED)).TakeUntil(exited)
				.Subscribe(exit => 
				{
					ExitSubscene(() => {
						stream.Publish(new CaveEvent {type = CaveEvent.EventType.EXITED, caveId = enter.caveId});
					});
				}, () =>
				{
				})
				.AddTo(subs);
		});
		
		enter.Subscribe(e =>
		{
			// The count restarts at zero on every entry. The SceneInfo is found by the Scene tag
			// when ENTERED arrives, which is after the push completes.
			int spawnersCleared = 0;
			SceneInfo sceneInfo = GameObject.FindGameObjectWithTag("Scene").GetComponentInChildren<SceneInfo>();
			stream.EventsOfType<EnemySpawnerEvent>()
				.Where(es => es.type == EnemySpawnerEvent.EventType.CLEARED)
				.TakeUntil(exited)
				.Subscribe(_ => {
					spawnersCleared++;
					// The CLEARED event fires when the count equals the scene's spawner count; for
					// example, with 3 spawners it fires on the third spawner CLEARED event. With
					// zero spawners it never fires.
					if(spawnersCleared == sceneInfo.spawners.Length){
						stream.Publish(new CaveEvent {type = CaveEvent.EventType.CLEARED, caveId = e.caveId});
					}
				}, () => {
				})
				.AddTo(subs);
		});
	}

	private void InitTemple()
	{
		stream.EventsOfType<TempleAction>().Where(e => e.type == TempleAction.ActionType.Enter).Subscribe(e =>
		{
			// The temple always loads the ArcaneTemple scene, and the entering trigger's skill id
			// is carried on the Entered event.
			EnterSubscene("ArcaneTemple", () =>
			{
				stream.Publish(new TempleEvent {type = TempleEvent.EventType.Entered, skillId = e.trigger.skillId});
			});
		});
		
		stream.EventsOfType<TempleAction>().Where(e => e.type == TempleAction.ActionType.Exit).Subscribe(e =>
		{
			// Leaving pops the scene with no callback, so no temple exit event is published here.
			ExitSubscene();
		});
	}

	private void InitKitCat()
	{
		stream.EventsOfType<KitCatAction>().Where(e => e.type == KitCatAction.ActionType.Enter).Subscribe(e =>
		{
			EnterSubscene("Kitcat_smithy");
		});
		
		stream.EventsOfType<KitCatAction>().Where(e => e.type == KitCatAction.ActionType.Exit).Subscribe(e =>
		{
			ExitSubscene();
		});
	}
	
	private void SaveCheckpoint(Vector3 position)
	{
		Game.instance.gameData.player.worldmap.lastCheckpoint.Value = position;
	}
	
    private void InitMetaMarkers(SceneInfo info)
    {
	    // Guards against subscribing and instantiating twice; only Reset sets the flag back to
	    // false.
	    if (IsMetaMarkersInit)
	    {
		    return;
	    }
    
	    var fade = Game.instance.staticGameData.values.visuals.metaMarkerFadeDuration;
	    var monumentsVisited = Game.instance.gameData.player.meta.monumentsVisited;
	    var cavesCompleted = Game.instance.gameData.player.meta.cavesCompleted;
	    
	    // reiniting meta markers after a reset
	    monumentsVisited.ObserveReset().Subscribe(e => {
		    foreach (var kvp in metaTriggers)
		    {
			    MessageTrigger trigger = kvp.Value as MessageTrigger;
			    if (trigger != null)
			    {
				    var marker = trigger.GetComponentInChildren<MetaMarker>(true);
				    marker.SetEnabled(true);
				    marker.gameObject.SetActive(true);
				    marker.sprite.SetAlpha(1);
			    }
		    }
	    }).AddTo(subs);
	    
	    // hide visited markers
	    monumentsVisited.ObserveAdd().Subscribe(e => {
		    // Only ids with a tracked trigger get updated. The marker is disabled at once and
		    // deactivated only after its fade finishes.
		    if (metaTriggers.TryGetValue(e.Value.id, out var gameTrigger))
		    {
			    var marker = gameTrigger.GetComponentInChildren<MetaMarker>(true);
			    marker.SetEnabled(false);
			    marker.sprite.DOFade(0, fade).OnComplete(() =>
			    {
				    marker.gameObject.SetActive(false);
			    });
		    }
	    }).AddTo(subs);
	    
	    // reiniting meta markers after a reset
	    cavesCompleted.ObserveReset().Subscribe(e => {
		    foreach (var kvp in metaTriggers)
		    {
			    CaveTrigger trigger = kvp.Value as CaveTrigger;
			    if (trigger != null)
			    {
				    var marker = trigger.GetComponentInChildren<CaveMetaMarker>(true);    
				    marker.SetEnabled(true);
				    marker.SetCaveCleared(false);
				    marker.SetChestsCollected(false);
			    }
		    }
	    }).AddTo(subs);
	    // Markers for Caves
	    cavesCompleted.ObserveAdd().Subscribe(e => {
		    // A completed cave keeps its marker visible but switches it to the cleared state, then
		    // reports whether all of the cave's chests are collected.
		    if (metaTriggers.TryGetValue(e.Value.id, out var gameTrigger))
		    {
			    var marker = gameTrigger.GetComponentInChildren<CaveMetaMarker>(true);    
			    marker.SetEnabled(true);
			    marker.SetCaveCleared(true);
			    CaveTrigger cave = gameTrigger as CaveTrigger;
			    if (cave != null)
			    {
				    StaticCaveData.CaveData caveData;
				    bool allChestsFound = true; 
				    // Every chest listed for the cave must be in chestsCollected. Example: chests
				    // c1 and c2 with only c1 collected give false. A cave with no chests, or one
				    // missing from the database, gives true.
				    if (caveToChestMap.TryGetValue(cave.caveId, out caveData))
				    {
					    for (int i = 0; i < caveData.chests.Length; i++)
					    {
						    allChestsFound = allChestsFound && (Game.instance.gameData.player.meta.chestsCollected.FindIndex(
							    delegate(CollectionData obj) {
								    return obj.id == caveData.chests[i];
							    }) != -1);
					    }
				    }
				    marker.SetChestsCollected(allChestsFound);
			    }
		    }
	    }).AddTo(subs);
	    // Chests in caves
	    stream.EventsOfType<ChestEvent>().Where(e => e.type == ChestEvent.EventType.OPENED)
		    .Subscribe(e => {
		    ChestTrigger chest = e.trigger;
		    string caveId;
		    // Chests that are not listed under any cave in the database leave every marker
		    // unchanged.
		    if (chestToCaveMap.TryGetValue(chest.triggerId, out caveId))
		    {
			    foreach (var kvp in metaTriggers)
			    {
				    CaveTrigger cave = kvp.Value as CaveTrigger;
				    if (cave != null && cave.caveId == caveId)
				    {
					    StaticCaveData.CaveData caveData;
					    var marker = cave.GetComponentInChildren<CaveMetaMarker>(true);
					    marker.SetEnabled(true);
					    bool cleared = false;
					    // The cleared state is looked up by the cave trigger's triggerId, the same
					    // key used when cavesCompleted entries are added.
					    for (int i = 0; i < Game.instance.gameData.player.meta.cavesCompleted.Count; i++)
					    {
						    if (Game.instance.gameData.player.meta.cavesCompleted[i].id == cave.triggerId)
						    {
							    cleared = true;
						    }
					    }
					    marker.SetCaveCleared(cleared);
					    bool allChestsFound = true;
					    if (caveToChestMap.TryGetValue(cave.caveId, out caveData))
					    {
						    for (int i = 0; i < caveData.chests.Length; i++)
						    {
							    allChestsFound = allChestsFound && (Game.instance.gameData.player.meta.chestsCollected.FindIndex(
								    delegate(CollectionData obj) {
									    return obj.id == caveData.chests[i];
								    }) != -1);
						    }
					    }
					    marker.SetChestsCollected(allChestsFound);
				    }
			    }
		    }
	    }).AddTo(subs);
	    
	    // Markers for Skills
	    // reiniting meta markers after a reset
	    Game.instance.gameData.player.skills.obtained.ObserveReset().Subscribe(e => {
		    // Restores full visibility of every temple marker, undoing the fade done when a skill
		    // is obtained.
		    foreach (var kvp in metaTriggers)
		    {
			    ArcaneTempleTrigger trigger = kvp.Value as ArcaneTempleTrigger;
			    if (trigger != null)
			    {
				    var marker = trigger.GetComponentInChildren<MetaMarker>(true);
				    marker.SetEnabled(true);
				    marker.gameObject.SetActive(true);
				    marker.sprite.SetAlpha(1);
			    }
		    }
	    }).AddTo(subs);
	    
	    // show markers for Skills
	    Game.instance.gameData.player.skills.obtained.ObserveAdd().Subscribe(e => {
		    foreach (var kvp in metaTriggers)
		    {
			    ArcaneTempleTrigger trigger = kvp.Value as ArcaneTempleTrigger;
			    // Markers are matched to the obtained skill by skill id, so every temple trigger
			    // with that id fades out.
			    if (trigger != null && trigger.skillId == e.Value.data.skillId)
			    {
				    var marker = trigger.GetComponentInChildren<MetaMarker>(true);
				    marker.SetEnabled(false);
				    marker.sprite.DOFade(0, fade).OnComplete(() =>
				    {
					    marker.gameObject.SetActive(false);
				    });
			    }
		    }
	    }).AddTo(subs);
	    
	    // create the meta markers
	    for (int i = 0; i < info.gameTriggers.Length; i++)
	    {
		    // The marker subscriptions above are already in place when the markers are created.
		    // metaTriggers.Add throws if two monuments, caves or temples share a triggerId.
		    GameTrigger trigger = info.gameTriggers[i];
		    
		    MetaMarker marker;
		    
		    // Using message triggers for monuments
		    MessageTrigger messageTrigger = trigger as MessageTrigger;
		    if (messageTrigger != null && messageTrigger.metaType == MetaType.Monument)
		    {    
			    //markers being hidden for monuments already visited
			    marker = Instantiate(metaMarkerPrefab, messageTrigger.transform, false).GetComponent<MetaMarker>();
			    // A monument's marker starts hidden if the monument is already in the visited
			    // list.
			    marker.SetActive(!CollectionData.Contains(ref monumentsVisited, messageTrigger.triggerId));
			    metaTriggers.Add(messageTrigger.triggerId, messageTrigger);
		    }
		    else
		    {
			    CaveTrigger caveTrigger = trigger as CaveTrigger;
			    if (caveTrigger != null)
			    {
				    marker = Instantiate(caveMetaMarkerPrefab, caveTrigger.transform, false).GetComponent<CaveMetaMarker>();
				    // A cave's marker starts hidden if its triggerId is already among the
				    // completed caves.
				    marker.SetActive(!CollectionData.Contains(ref cavesCompleted, caveTrigger.triggerId));
				    metaTriggers.Add(caveTrigger.triggerId, caveTrigger);
			    }
			    else 
			    {
				    ArcaneTempleTrigger arcaneTempleTrigger = trigger as ArcaneTempleTrigger;
				    if (arcaneTempleTrigger != null)
				    {
					    Skill skill = Game.instance.skillManager.GetSkill(arcaneTempleTrigger.skillId);
						marker = Instantiate(metaMarkerPrefab, arcaneTempleTrigger.transform, false).GetComponent<MetaMarker>();
						// A temple's marker starts hidden if its skill is already learned.
						marker.SetActive(!skill.isLearned);
						metaTriggers.Add(arcaneTempleTrigger.triggerId, arcaneTempleTrigger);
				    }
				    else
				    {
					    TownTrigger townTrigger = trigger as TownTrigger;
					    if (townTrigger != null)
					    {
						    // Town and watchtower markers are created but not stored in
						    // metaTriggers, so none of the observers in this method update them.
						    var questMarker = Instantiate(questMetaMarkerPrefab, townTrigger.transform, false).GetComponent<QuestMetaMarker>();
						    questMarker.SetData(Game.instance.townManager.GetTown(townTrigger.townId));
					    }
					    else
					    {
						    if (messageTrigger != null && messageTrigger.metaType == MetaType.WatchTower)
						    {
							    var infoMarker = Instantiate(infoMetaMarkerPrefab, messageTrigger.transform, false).GetComponent<InfoMetaMarker>();
						    }
					    }
				    }
			    }
		    }
	    }
	    
	    // Also save score for cave completion
	    stream.EventsOfType<CaveEvent>().Where(e => e.type == CaveEvent.EventType.CLEARED)
		    .Subscribe(e => {
			    // Records a cleared cave once and requests a save. The Add fires the
			    // cavesCompleted add observer above, which switches the marker to cleared. The
			    // loop stops after the first matching trigger.
			    foreach (var kvp in metaTriggers)
			    {
				    CaveTrigger trigger = kvp.Value as CaveTrigger;
				    if (trigger != null && trigger.caveId == e.caveId && !CollectionData.Contains(ref cavesCompleted, trigger.triggerId))
				    {
					    cavesCompleted.Add(new CollectionData
					    {
						    id = trigger.triggerId,
						    timestamp = DateTime.Now
					    });
					    Game.gameStream.Publish(new SaveEvent
					    {
						    type = SaveEvent.EventType.CAVE_COMPLETED
					    });
					    break;
				    }
			    }
		    }).AddTo(subs);
	    
	    // hide other meta markers if skill obtained
	    stream.EventsOfType<SkillEvent>().Where(e => e.type == SkillEvent.EventType.OBTAINED).Subscribe(e => {
		    foreach (var kvp in metaTriggers)
		    {
			    ArcaneTempleTrigger trigger = kvp.Value as ArcaneTempleTrigger;
			    if (trigger != null)
			    {
				    var skill = Game.instance.skillManager.GetSkill(trigger.skillId);
				    var marker = trigger.GetComponentInChildren<MetaMarker>(true);
				    marker.gameObject.SetActive(!skill.isLearned);
				    break;
			    }
		    }
	    }).AddTo(subs);
	    
	    IsMetaMarkersInit = true;
    
	    // Reacts to every ShowMetaMarkers change once the game has started, hiding the markers of
	    // temples whose skill is already in the obtained list.
	    Game.instance.gameData.system.ShowMetaMarkers.Where(e => Game.instance.gameData.system.GameStarted).Subscribe(e => {
		    foreach (var kvp in metaTriggers)
		    {
			    ArcaneTempleTrigger trigger = kvp.Value as ArcaneTempleTrigger;
			    if (trigger != null)
			    {
				    if (Game.instance.gameData.player.skills.obtained.Contains(Game.instance.skillManager.GetSkill(trigger.skillId)))
				    {
					    var marker = trigger.GetComponentInChildren<MetaMarker>(true);
					    marker.SetEnabled(false);
					    marker.sprite.SetAlpha(0);
					    marker.gameObject.SetActive(false);
				    }
			    }
		    }
	    }).AddTo(subs);
    }

	/// <summary>
	/// lastPosition records the map position before the push so that ExitSubscene can teleport back
	/// to it. The callback runs once the push completes, after EXIT is published.
	/// </summary>
	public void EnterSubscene(string sceneId, Action callback = null)
	{
		Game.instance.player.StopMove();
		
		// 1. set playerstate to "lastposition"
		Game.instance.gameData.player.worldmap.lastPosition.Value = Game.instance.gameData.player.worldmap.position.Value;

		// 2. push new scene
		Game.instance.sceneManager.PushScene(sceneId, () =>
		{
			stream.Publish(new WorldMapTriggerEvent {type = WorldMapTriggerEvent.EventType.EXIT});
			callback?.Invoke();
		});
	}

	public void ExitSubscene(Action callback = null)
	{
		Game.instance.player.StopMove();
		
		// 1. pop scene
		Game.instance.sceneManager.PopScene(() =>
		{
			// 2. set player position to "lastposition"
			Game.instance.player.TeleportTo(Game.instance.gameData.player.worldmap.lastPosition.Value);

			// 3. if no ENTER arrives shortly after the player is placed, force an EXIT
			var entered = false;
			// The listener completes on the first ENTER or after 0.25 seconds, whichever comes
			// first. The completion handler runs in both cases, and the entered flag decides
			// whether EXIT is sent.
			stream.EventsOfType<WorldMapTriggerEvent>()
				.Where(e => e.type == WorldMapTriggerEvent.EventType.ENTER)
				.Take(1)
				.Take(TimeSpan.FromSeconds(0.25f))
				.Subscribe(e =>
				{
					entered = true;
				}, () =>
				{
					if (!entered) stream.Publish(new WorldMapTriggerEvent { type = WorldMapTriggerEvent.EventType.EXIT });
				});

			// The callback runs right after the listener is set up, not after the 0.25 second
			// wait.
			callback?.Invoke();
		});
	}
	
	/// <summary>
	/// Clearing subs disposes every marker and per-visit subscription while keeping the container
	/// usable. Together with the cleared flag and trigger map, this lets InitMetaMarkers run again
	/// on the next overworld activation.
	/// </summary>
	public void Reset()
	{
		IsMetaMarkersInit = false;
		metaTriggers.Clear();
		grid.Reset();
		subs.Clear();
	}

	/// <summary>
	/// Clearing both lists first fires their reset observers, which show the markers again. Each
	/// later Add fires the add observers, which fade out monument markers and set caves to cleared.
	/// Triggers that are neither monuments nor caves are not added, and the two ids compared below
	/// are skipped. No SaveEvent is published here.
	/// </summary>
	public void CompleteForGOG()
	{
		Game.instance.gameData.player.meta.monumentsVisited.Clear();
		Game.instance.gameData.player.meta.cavesCompleted.Clear();
		Debug.Log("Adding Monuments and Caves...");
		foreach (var kvp in metaTriggers)
		{
			if (kvp.Value.triggerId == "catnip_cove_cave_trigger" || kvp.Value.triggerId == "MonumentTrigger_SouthPoint")
			{
				continue;
			}
			MessageTrigger messageTrigger = kvp.Value as MessageTrigger;
			if (messageTrigger != null && messageTrigger.metaType == MetaType.Monument)
			{
				var monumentsVisited = Game.instance.gameData.player.meta.monumentsVisited;
				monumentsVisited.Add(new CollectionData
				{
					id = messageTrigger.triggerId,
					timestamp = DateTime.Now
				});
			}
			
			CaveTrigger caveTrigger = kvp.Value as CaveTrigger;
			if (caveTrigger != null && caveTrigger)
			{
				var cavesCompleted = Game.instance.gameData.player.meta.cavesCompleted;
				cavesCompleted.Add(new CollectionData
				{
					id = caveTrigger.triggerId,
					timestamp = DateTime.Now
				});
			}
		}
	}
}
