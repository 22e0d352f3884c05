/*
 * Runs the life cycle of pooled enemies. Awake builds one object pool per enemy type. Start
 * subscribes to the game event stream, so spawner events take an enemy from a pool, place it and
 * activate it, while death, despawn and scene events return it. Active enemies live in the world
 * data's enemies list, which Update and FixedUpdate tick each frame. A local list of enemies
 * targeting the player decides when combat ENTER and EXIT events are published. Awake must run
 * before any spawn, since GetEnemy needs the pools it creates.
 */
using UnityEngine;
using System;
using System.Linq;
using UniRx;
using System.Collections.Generic;
using CatQuest;
using CatQuest.Gameplay;
using CatQuest.Data.Static;

public class EnemyManager : MonoBehaviour {

    /// <summary>
    /// Parallel to enemyDataAssets: LoadEnemyData pairs the id at index i with the asset at the
    /// same index, so enemyDataAssets needs at least as many entries.
    /// </summary>
    [SerializeField] private List<string> enemyIds;
    [SerializeField] private List<StaticEnemyData> enemyDataAssets;
    /// <summary>
    /// Keyed by the ids in enemyIds and read by GetEnemy; pools are keyed separately by each
    /// asset's own enemyId.
    /// </summary>
    private Dictionary<string, StaticEnemyData> enemyData = new Dictionary<string, StaticEnemyData>();
    
    private List<EnemySpawner> spawners;

    /// <summary>
    /// Both containers are created in Awake and kept across scene loads. Spawned enemies go under
    /// container, and returned ones under inactiveContainer, which sits at x = -1000.
    /// </summary>
    private GameObject container;
    private GameObject inactiveContainer;

    /// <summary>
    /// Spawners of loaded scenes, keyed by spawnerId; filled on SCENE_INFO_LOADED, emptied on
    /// SCENE_INFO_UNLOADED and read by GetSpawner.
    /// </summary>
    private Dictionary<string, EnemySpawner> indexedSpawners = new Dictionary<string, EnemySpawner>();

    [Header("Debug Info")]
    [SerializeField] private List<Enemy> enemies;
    /// <summary>
    /// One pool per StaticEnemyData.enemyId, so assets that share an enemyId share a pool.
    /// </summary>
    private Dictionary<string, ObjectPool> pooledEnemies = new Dictionary<string, ObjectPool>();
    /// <summary>
    /// Maps each object a pool creates to its Enemy component, filled in the pool's OnCreate
    /// callback and used by the other callbacks.
    /// </summary>
    private Dictionary<GameObject, Enemy> cachedEnemies = new Dictionary<GameObject, Enemy>();
    private WorldGrid grid;

    void Awake()
    {
        // The world data's own list is used, so the set of active enemies is shared with game data
        // rather than held only here.
        enemies = Game.instance.gameData.world.enemies;
        grid = Game.instance.gameData.world.grid;

        LoadEnemyData();

        container = new GameObject("EnemyContainer");
        DontDestroyOnLoad(container);

        inactiveContainer = new GameObject("EnemyContainer (Inactive)");
        inactiveContainer.transform.position = new Vector3(-1000, 0, 0);
        DontDestroyOnLoad(inactiveContainer);
    }

    void Start()
    {
        GameStream stream = Game.gameStream;
        // SPAWN events from a spawner go to SpawnEnemy.
        stream.EventsOfType<EnemySpawnerEvent>()
            .Where(e => e.type == EnemySpawnerEvent.EventType.SPAWN)
            .Subscribe(SpawnEnemy);

        stream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.DIED)
            .Subscribe(e =>
            {
                // A player death ends combat at once; a second DIED subscription below resets the
                // pooled enemies.
                stream.Publish(new CombatEvent()
                {
                    type = CombatEvent.EventType.EXIT
                });
            });

        stream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP)
            .Subscribe(a =>
            {
                // Opening the minimap hides every enemy in the active list, and closing it shows
                // them again.
                foreach (var enemy in enemies)
                {
                    enemy.Hide();
                }
            });

        stream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.CLOSE_MINIMAP)
            .Subscribe(a =>
            {
                foreach (var enemy in enemies)
                {
                    enemy.Show();
                }
            });

        stream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.DIED)
            .Subscribe(e =>
            {
                ResetEnemies();
            });

        // reset enemy's health after sleeping
        stream.EventsOfType<PlayerEvent>()
            .Where(e => e.type == PlayerEvent.EventType.SLEPT)
            .Subscribe(e =>
            {
                // Restores each pooled enemy's current health to its hp value, reaching the Enemy
                // of each pooled object through cachedEnemies.
                foreach (var poolObject in pooledEnemies.Values)
                {
                    poolObject.ForEach((obj) => {
                        Enemy enemy;
                        cachedEnemies.TryGetValue(obj, out enemy);
                        enemy.data.combat.currentHealth.Value = enemy.data.combat.hp.Value;
                    });
                }
            });

        InitSystemEvents();
        InitQuestEvents();
        InitSpawnerEvents();
        InitEnemyEvents();
    }

    void InitEnemyEvents()
    {
        IObservable<EnemyEvent> events = Game.gameStream.EventsOfType<EnemyEvent>();

        // DIE stops the enemy and takes it off the active list; DIED later drops rewards and
        // returns it to the pool.
        events.Where(e => e.type == EnemyEvent.EventType.DIE)
            .Subscribe(OnEnemyDie);

        events.Where(e => e.type == EnemyEvent.EventType.DIED)
            .Subscribe(OnEnemyDied);

        events.Where(e => e.type == EnemyEvent.EventType.DESPAWN)
            .Subscribe(DespawnEnemy);

        // Captured by the handlers below. ENTER is published when the first hostile is added, and
        // EXIT when a removal leaves the list empty. Example: two enemies target the player, which
        // gives one ENTER; the first to untarget leaves one, so there is no EXIT until the second
        // goes.
        List<Enemy> hostiles = new List<Enemy>();
        events.Where(e => e.type == EnemyEvent.EventType.TARGETED_PLAYER)
            .Subscribe(e =>
            {
                if (hostiles.Count == 0)
                {
                    Game.gameStream.Publish(new CombatEvent()
                    {
                        type = CombatEvent.EventType.ENTER
                    });
                }
                hostiles.Add(e.enemy);
            });

        events.Where(e => 
            e.type == EnemyEvent.EventType.UNTARGETED_PLAYER || 
            e.type == EnemyEvent.EventType.DIED ||
            e.type == EnemyEvent.EventType.DESPAWNED ||
            e.type == EnemyEvent.EventType.DEACTIVATED
        ).Subscribe(
            e => 
            {
                // Removing an enemy that is not in the list changes nothing, but EXIT is still
                // published whenever the list is empty afterwards.
                hostiles.Remove(e.enemy);
                if (hostiles.Count == 0)
                {
                    Game.gameStream.Publish(new CombatEvent()
                    {
                        type = CombatEvent.EventType.EXIT
                    });
                }
            }
        );

        IObservable<CaveEvent> caveEvents = Game.gameStream.EventsOfType<CaveEvent>();
        caveEvents.Where(e => e.type == CaveEvent.EventType.ENTERED || e.type == CaveEvent.EventType.EXITED)
            .Subscribe(
                _ => {
                    // Entering or leaving a cave drops every hostile and ends combat, whatever is
                    // still targeting.
                    hostiles.Clear();
                    Game.gameStream.Publish(new CombatEvent()
                    {
                        type = CombatEvent.EventType.EXIT
                    });
                }
            );

        // ActivateEnemy, DeactivateEnemy and DeactivateEnemies publish these events; the enemy's
        // own hooks run in response.
        events.Where(e => e.type == EnemyEvent.EventType.ACTIVATED)
            .Subscribe(e =>
            {
                e.enemy.OnActivate();
            });

        events.Where(e => e.type == EnemyEvent.EventType.DEACTIVATED)
            .Subscribe(e =>
            {
                e.enemy.OnDeactivate();
            });
    }

    void InitSystemEvents()
    {
        IObservable<SystemEvent> eventStream = Game.gameStream.EventsOfType<SystemEvent>();

        eventStream.Where(e => e.type == SystemEvent.EventType.SCENE_INFO_LOADED)
            .Subscribe(e =>
            {
                // Spawners start inactive, and quest objectives or SCENE_ACTIVATED decide when
                // they spawn.
                foreach (var spawner in e.info.spawners)
                {
                    // deactivate all the spawners
                    spawner.gameObject.SetActive(false);

                    // cache the spawners into a dictionary
                    if (!string.IsNullOrEmpty(spawner.spawnerId))
                    {
                        // Dictionary.Add throws on a duplicate spawnerId; the error is logged, and
                        // the first spawner with that id stays indexed.
                        try
                        {
                            indexedSpawners.Add(spawner.spawnerId, spawner);
                        }
                        catch (ArgumentException exception)
                        {
                            Debug.LogErrorFormat("EnemyManager::IndexSpawner - spawner id error {0}, for id {1}", exception.Message, spawner.spawnerId);
                        }
                    }
                }
            });

        eventStream.Where(e => e.type == SystemEvent.EventType.SCENE_ACTIVATED)
            .Subscribe(e => 
            {
                for (int i = 0; i < e.info.spawners.Length; i++)
                {
                    grid.AddElement(e.info.spawners[i]);
                }

                // Outside the overworld, each spawner not marked quest-only spawns all its enemies
                // at once; overworld spawners are not spawned here.
                if (Game.instance.sceneManager.currentScene.type != SceneType.Overworld)
                {
                    for (int i = 0; i < e.info.spawners.Length; i++)
                    {
                        EnemySpawner spawner = e.info.spawners[i];

                        if (!spawner.isQuestOnly) 
                        {
                            spawner.SpawnAll();
                        }
                    }
                }
            });

        eventStream.Where(e => e.type == SystemEvent.EventType.SCENE_INFO_UNLOADED)
            .Subscribe(e =>
            {
                // remove the spawners from the cache
                foreach (var spawner in e.info.spawners)
                {
                    if (!string.IsNullOrEmpty(spawner.spawnerId))
                    {
                        indexedSpawners.Remove(spawner.spawnerId);
                    }
                }
            });

        eventStream.Where(e => e.type == SystemEvent.EventType.SCENE_DEACTIVATED)
            .Subscribe(e =>
            {
                // Leaving a scene returns every active enemy to its pool.
                DeactivateEnemies();
            });
    }

    void InitSpawnerEvents()
    {
        GameStream stream = Game.gameStream;
    }

    void InitQuestEvents()
    {
        GameStream stream = Game.gameStream;

        stream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_START)
            .Where(e => e.objectiveType == ObjectiveType.SPAWNER)
            .Subscribe(e =>
            {
                // GetSpawner throws if the id is not indexed, so the spawner's scene info must be
                // loaded before a spawner objective starts.
                EnemySpawner spawner = GetSpawner(e.spawnerId);
                spawner.Activate();
            });

        // Both OBJECTIVE_END and OBJECTIVE_COMPLETE deactivate the objective's spawner.
        stream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_END)
            .Where(e => e.objectiveType == ObjectiveType.SPAWNER)
            .Subscribe(e =>
            {
                EnemySpawner spawner = GetSpawner(e.spawnerId);
                spawner.Deactivate();
            });

        stream.EventsOfType<QuestEvent>()
            .Where(e => e.type == QuestEvent.EventType.OBJECTIVE_COMPLETE)
            .Where(e => e.objectiveType == ObjectiveType.SPAWNER)
            .Subscribe(e =>
            {
                EnemySpawner spawner = GetSpawner(e.spawnerId);
                spawner.Deactivate();
            });
    }

    void FixedUpdate()
    {
        for (int i = 0, n = enemies.Count; i < n; i++)
        {
            enemies[i].FixedUpdateEnemy(Time.fixedDeltaTime);
        }
    }

    void Update()
    {
        int n = enemies.Count;
        float dt = Time.deltaTime;
        for (int i = 0; i < n; i++)
        {
            enemies[i].UpdateEnemy(dt);
        }
    }

    /// <summary>
    /// Looks up static data by id, then the pool keyed by that data's enemyId, and sets the pooled
    /// enemy's data for the level. An unknown id throws the static-data error. A missing pool, or a
    /// null from the pool, throws the second error, so callers never receive null.
    /// </summary>
    public GameObject GetEnemy(string id, int level)
    {
        StaticEnemyData data;
        if (enemyData.TryGetValue(id, out data))
        {
            ObjectPool poolObj;
            if (pooledEnemies.TryGetValue(data.enemyId, out poolObj))
            {
                GameObject g;
                g = poolObj.Get();
                if (g != null)
                {
                    Enemy enemy = g.GetComponent<Enemy>();
                    enemy.SetData(level);
                    return g;
                }
            }
        }
        else
        {
            throw new UnityException("EnemyManager::GetEnemy - could not get static data for id: " + id);
        }
        throw new UnityException("EnemyManager::GetEnemy - could not get an enemy for id: " + id);
    }

    /// <summary>
    /// Uses the same enemyId key as GetEnemy; an enemy whose type has no pool throws.
    /// </summary>
    public void ReturnEnemyToPool(Enemy enemy)
    {
        ObjectPool poolObj;
        if (pooledEnemies.TryGetValue(enemy.staticData.enemyId, out poolObj))
        {
            poolObj.Return(enemy.gameObject);
        }
        else
        {
            throw new UnityException("EnemyManager::ReturnEnemyToPool - some error occurred");
        }
    }

    public EnemySpawner GetSpawner(string spawnerId)
    {
        EnemySpawner spawner;
        if (indexedSpawners.TryGetValue(spawnerId, out spawner))
        {
            return spawner;
        }
        else
        {
            throw new UnityException("EnemyManager::GetSpawner - spawner not found for id: " + spawnerId);
        }
    }

    void SpawnEnemy(EnemySpawnerEvent e)
    {
        // The player's level times levelModifier, floored, but never below minLevel. Example:
        // minLevel 2, modifier 0.5 and player level 7 give floor(3.5) = 3; player level 3 gives 1,
        // which is raised to 2.
        int level = Mathf.Max(e.spawner.minLevel, Mathf.FloorToInt(e.spawner.levelModifier * Game.instance.gameData.player.progression.level.Value));
        GameObject enemyObj = GetEnemy(e.spawner.enemyId, level);
        Enemy enemy = enemyObj.GetComponent<Enemy>();
        enemyObj.transform.SetParent(container.transform, false);

        // The same point goes to the transform and to the reactive map position, so the two agree.
        Vector2 position = e.spawner.GetRandomPointInSpawner();
        enemy.transform.position = position;
        enemy.data.worldmap.position.Value = position;

        enemy.spawner = e.spawner;
        enemy.spawner.OnEnemySpawned(enemy);

        // The enemy joins the grid and the active list, then fades in over the configured
        // duration, before SPAWNED goes out.
        ActivateEnemy(enemy);
        enemy.FadeTo(1, Game.instance.staticGameData.values.visuals.monsterSpawningFadeDuration);
        Game.gameStream.Publish(new EnemyEvent()
        {
            type = EnemyEvent.EventType.SPAWNED,
            enemy = enemy
        });
    }

    /// <summary>
    /// The spawner is told at once, but the enemy stays active until the fade to zero finishes.
    /// Only then is it pooled and DESPAWNED published, which also drops it from the hostiles list.
    /// </summary>
    void DespawnEnemy(EnemyEvent e)
    {
        Enemy enemy = e.enemy;
        enemy.spawner.OnEnemyDespawned(enemy);
        enemy.FadeTo(0, Game.instance.staticGameData.values.visuals.monsterSpawningFadeDuration, () => {
            DeactivateEnemy(enemy);
            Game.gameStream.Publish(new EnemyEvent()
            {
                type = EnemyEvent.EventType.DESPAWNED,
                enemy = enemy
            });
        });
    }

    /// <summary>
    /// Stops movement, cell activity, AI and attacks, and takes the enemy off the active list so it
    /// is no longer ticked; it stays out of its pool until DIED.
    /// </summary>
    void OnEnemyDie(EnemyEvent e)
    {
        e.enemy.data.worldmap.isMoving.Value = false;
        e.enemy.isCellActive = false;
        e.enemy.SetAIActive(false);
        e.enemy.SetAttack(false);

        enemies.Remove(e.enemy);
    }

    void OnEnemyDied(EnemyEvent e)
    {
        e.enemy.SetAttack(false);

        // drop gold and exp!
        StaticEnemyData enemyData = e.enemy.staticData;
        int level = e.enemy.data.bio.level;
        Vector3 deathPosition = e.enemy.GetHitbox().transform.position;
        // Both values must be positive, which also keeps the orb count from being zero in the
        // division.
        if (enemyData.numberGoldOrbsDropped > 0 && enemyData.baseGoldDrop > 0)
        {
            int goldAmt = Formula.GetGoldDropAmount(level, enemyData.baseGoldDrop);
            // Both operands are integers, so the total is split evenly with the remainder dropped.
            // Example: 10 gold over 3 orbs gives 3 orbs of 3 gold each.
            int goldPerOrb = Mathf.FloorToInt(goldAmt / enemyData.numberGoldOrbsDropped);
            for (int i = 0, length = enemyData.numberGoldOrbsDropped; i < length; i++)
            {
                VFXSystem.current.PlayCollectible(Collectible.Type.GOLD, deathPosition, goldPerOrb, true);
            }
        }

        if (enemyData.numberExpOrbsDropped > 0 && enemyData.baseExpDrop > 0)
        {
            int expAmt = Formula.GetExpDropAmount(level, enemyData.baseExpDrop, enemyData.expDropMultiplierPerLevel);
            // Same split as gold, using the exp formula, which also takes a per-level multiplier.
            int expPerOrb = Mathf.FloorToInt(expAmt / enemyData.numberExpOrbsDropped);
            for (int i = 0, length = enemyData.numberExpOrbsDropped; i < length; i++)
            {
                VFXSystem.current.PlayCollectible(Collectible.Type.EXP, deathPosition, expPerOrb, true);
            }
        }
        
        e.enemy.spawner.OnEnemyDied(e.enemy); // do OnEnemyDied first for preattached logic

        // If DIE already ran, the list removal finds nothing; cleanup, the return to the pool and
        // DEACTIVATED still happen.
        DeactivateEnemy(e.enemy);
    }

    void ActivateEnemy(Enemy enemy)
    {
        // This flag is what the pool's IsActive callback reports for the object.
        enemy.isActive = true;
        grid.AddElement(enemy);
        enemies.Add(enemy);
        Game.gameStream.Publish(new EnemyEvent()
        {
            type = EnemyEvent.EventType.ACTIVATED,
            enemy = enemy
        });
    }

    /// <summary>
    /// The reverse of ActivateEnemy: cleanup, removal from the update list, return to the pool
    /// (which moves it under inactiveContainer), then DEACTIVATED.
    /// </summary>
    void DeactivateEnemy(Enemy enemy)
    {
        enemy.Cleanup();
        enemies.Remove(enemy);
        ReturnEnemyToPool(enemy);
        Game.gameStream.Publish(new EnemyEvent()
        {
            type = EnemyEvent.EventType.DEACTIVATED,
            enemy = enemy
        });
    }

    /// <summary>
    /// Each enemy's spawner is told it despawned. The list is cleared once after the loop rather
    /// than entry by entry, so indices stay valid while iterating.
    /// </summary>
    void DeactivateEnemies()
    {
        for (int i = 0, n = enemies.Count; i < n; i++)
        {
            Enemy enemy = enemies[i];
            enemy.spawner.OnEnemyDespawned(enemy);
            enemy.Cleanup();
            ReturnEnemyToPool(enemy);
            Game.gameStream.Publish(new EnemyEvent()
            {
                type = EnemyEvent.EventType.DEACTIVATED,
                enemy = enemy
            });
        }
        enemies.Clear();
    }

    void ResetEnemies()
    {
        foreach (var poolObject in pooledEnemies.Values)
        {
            poolObject.ForEach((obj) => {
                Enemy enemy;
                cachedEnemies.TryGetValue(obj, out enemy);
                // Re-applies the enemy's data at its current level; it runs on player death.
                enemy.SetData(enemy.data.bio.level);
            });
        }
    }

    private void LoadEnemyData()
    {
        for (int i = 0; i < enemyIds.Count; i++)
        {
            var staticData = enemyDataAssets[i];

            // Dictionary.Add throws if enemyIds holds the same id twice.
            enemyData.Add(enemyIds[i], staticData);

            ObjectPool poolObj;
            if (!pooledEnemies.TryGetValue(staticData.enemyId, out poolObj))
            {
                // Pools start empty and may grow on demand.
                pooledEnemies.Add(staticData.enemyId, ObjectPool.Create(staticData.enemyPrefab, new ObjectPool.Settings(){
                    initialSize = 0,
                    maxSize = -1,
                    canGrow = true,
                    OnCreate = (GameObject obj) => {
                        // staticData is declared inside the loop body, so each pool's callbacks
                        // capture their own asset. Each new object starts inactive.
                        Enemy enemy = obj.GetComponent<Enemy>();
                        enemy.Init(staticData);
                        enemy.isActive = false;
                        cachedEnemies.Add(obj, enemy);
                    },
                    IsActive = (GameObject obj) => {
                        Enemy enemy;
                        cachedEnemies.TryGetValue(obj, out enemy);
                        return enemy.isActive;
                    },
                    OnReset = (GameObject obj) => {
                        Enemy enemy;
                        cachedEnemies.TryGetValue(obj, out enemy);
                        // Clears the flag that ActivateEnemy sets.
                        enemy.isActive = false;
                    },
                    OnReturn = (GameObject obj) => {
                        obj.transform.SetParent(inactiveContainer.transform, false);
                    }
                }));
            }
        }
    }

    /// <summary>
    /// Public entry that returns all active enemies to their pools.
    /// </summary>
    public void Reset()
    {
        DeactivateEnemies();
    }
}
