/*
 * Keeps a quota of enemies for one area and asks other code to create them by publishing SPAWN
 * events on the game stream. Created enemies are reported back through OnEnemySpawned and leave
 * through OnEnemyDespawned or OnEnemyDied. spawnCount is the target number of live enemies: full
 * for normal spawners, and zero for quest-only ones until Activate. Update raises spawnCount by
 * one each respawnTime seconds up to maxEnemies. The grid cell callbacks show or hide the spawner,
 * request missing enemies when the cell activates, and despawn enemies whose own cell is inactive.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class EnemySpawner : MonoBehaviour, IWorldGridCellElement {
    public bool isQuestObjective { get; private set; }

    public string enemyId;
    public int maxEnemies;
    public int respawnTime;
    public int minLevel;

    [Tooltip("This value is multiplied with the player's level, and used as the level of the enemy if it is greater than the min level.")]
    public float levelModifier;
    private float elapsed = 0f;

    [Header("Debug Info")]
    public List<Enemy> enemies = new List<Enemy>();
    private Collider2D spawnArea;

    #region Quest Stuff

    [Header("Quest")]
    public string spawnerId;

    public bool isQuestOnly = false;
    public bool isQuestActivated = false;
    /// <summary>
    /// Target count of live enemies. SpawnAll, Activate and cell activation each publish one SPAWN
    /// per missing enemy, that is spawnCount minus enemies.Count.
    /// </summary>
    public int spawnCount = 0;
    public bool isCellActive = false;

    #endregion

    #region MonoBehaviour

    private void Awake() {
        cachedTransform = transform;

        spawnArea = GetComponent<Collider2D>();
        spawnArea.isTrigger = true;
        isQuestObjective = false;

        // Quest-only spawners start with a quota of zero, and all others start full.
        spawnCount = isQuestOnly ? 0 : maxEnemies;
    }

    private void Update() {
        if (Game.instance.IsPaused) {
            return;
        }

        // A respawnTime of zero turns timed refilling off. For example, with respawnTime 5,
        // maxEnemies 3 and spawnCount 1, after 5 seconds the count becomes 2 and one SPAWN is
        // sent. After 5 more seconds it becomes 3 and the timer stops.
        if (respawnTime > 0 && spawnCount < maxEnemies) {
            elapsed += Time.deltaTime;

            if (elapsed >= respawnTime) {
                spawnCount += 1;
                SpawnEnemy();
                // The timer is reset to zero rather than reduced, so time past respawnTime in the
                // same frame is dropped.
                elapsed = 0f;
            }
        }
    }

    #endregion

    private void SpawnEnemy() {
        Game.gameStream.Publish(new EnemySpawnerEvent {
            type = EnemySpawnerEvent.EventType.SPAWN,
            spawner = this,
        });
    }

    public void SpawnAll() {
        // If more enemies are tracked than spawnCount, missingCount is zero or negative and
        // nothing is published.
        var missingCount = spawnCount - enemies.Count;

        for (var i = 0; i < missingCount; i++) {
            SpawnEnemy();
        }
    }

    public void OnEnemySpawned(Enemy enemy) {
        enemies.Add(enemy);
        enemy.SetIsQuestObjective(isQuestObjective);
    }

    public void OnEnemyDespawned(Enemy enemy) {
        enemies.Remove(enemy);
    }

    public void OnEnemyDied(Enemy enemy) {
        // A death lowers the quota so timed respawn can raise it again. A despawn keeps the quota,
        // so cell reactivation asks for that enemy again.
        spawnCount -= 1;
        enemies.Remove(enemy);

        // Can't think of a better way to tell QuestManager that this spawner is done at the moment
        if (respawnTime == 0 && enemies.Count == 0) {
            Game.gameStream.Publish(new EnemySpawnerEvent {
                type = EnemySpawnerEvent.EventType.CLEARED,
                spawner = this,
            });
        }
    }

    /// <summary>
    /// Picks a point for the collider shape. For a circle it offsets by a random unit-circle point
    /// scaled by the radius. For a box it adds a uniform offset within the size, centred on the
    /// transform. For a polygon it samples inside its world bounds until OverlapPoint accepts one.
    /// Other collider types return the spawner position.
    /// </summary>
    public Vector2 GetRandomPointInSpawner() {
        var position = transform.position;

        var circle = spawnArea as CircleCollider2D;
        if (circle) {
            var pos = Random.insideUnitCircle * circle.radius;
            position.x += pos.x;
            position.y += pos.y;
        }

        var box = spawnArea as BoxCollider2D;
        if (box) {
            float x = (Random.value - 0.5f) * box.size.x;
            float y = (Random.value - 0.5f) * box.size.y;
            position.x += x;
            position.y += y;
        }

        var poly = spawnArea as PolygonCollider2D;
        if (poly) {
            // An inactive polygon skips sampling and returns the spawner's own position.
            if (!poly.gameObject.activeInHierarchy) {
                return position;
            }

            bool valid = false;
            Vector2 pos;
            do {
                pos.x = Random.Range(poly.bounds.min.x, poly.bounds.max.x);
                pos.y = Random.Range(poly.bounds.min.y, poly.bounds.max.y);
                valid = poly.OverlapPoint(pos);
            } while (!valid);

            // Polygon samples are taken in world bounds, so they replace the position instead of
            // adding to it.
            position.x = pos.x;
            position.y = pos.y;
        }

        return position;
    }

    /// <summary>
    /// Enables the component, marks enemies as quest objectives and fills the quota. Missing
    /// enemies are requested at once only while the cell is active; otherwise
    /// OnGridCellBecameActive requests them later.
    /// </summary>
    public void Activate() {
        enabled = true;
        isQuestActivated = true;
        SetIsQuestObjective(true);
        spawnCount = maxEnemies;

        if (isCellActive) {
            var missingCount = spawnCount - enemies.Count;

            for (var i = 0; i < missingCount; i++) {
                SpawnEnemy();
            }
        }
    }

    public void Deactivate() {
        isQuestActivated = false;
        spawnCount = 0;

        // Iterating a copy keeps the loop valid even if despawning removes enemies from the list.
        foreach (var enemy in enemies.ToArray()) {
            enemy.Despawn();
        }

        enabled = false;
    }

    public void SetIsQuestObjective(bool isQuestObjective) {
        this.isQuestObjective = isQuestObjective;

        // Enemies spawned later receive the flag in OnEnemySpawned.
        foreach (var enemy in enemies) {
            enemy.SetIsQuestObjective(isQuestObjective);
        }
    }

    public WorldGridCell cell { get; set; }

    /// <summary>
    /// Set in Awake; GetPosition depends on Awake having run.
    /// </summary>
    private Transform cachedTransform;
    public Vector3 GetPosition() {
        return cachedTransform.position;
    }

    /// <summary>
    /// Normal spawners are shown whenever their cell activates, and quest-only ones only after
    /// Activate. Missing enemies are then requested with the same count rule as SpawnAll.
    /// </summary>
    public void OnGridCellBecameActive() {
        isCellActive = true;
        if (!isQuestOnly) {
            gameObject.SetActive(true);
        }

        if (isQuestActivated) {
            gameObject.SetActive(true);
        }

        var missingCount = spawnCount - enemies.Count;

        for (var i = 0; i < missingCount; i++) {
            SpawnEnemy();
        }
    }

    /// <summary>
    /// Hides the spawner unless it is quest-only and not activated. It despawns only enemies whose
    /// own cell is inactive, so enemies standing in an active cell stay tracked.
    /// </summary>
    public void OnGridCellBecameInactive() {
        isCellActive = false;
        if (!isQuestOnly) {
            gameObject.SetActive(false);
        }

        if (isQuestActivated) {
            isCellActive = false;
            gameObject.SetActive(false);
        }

        var enemiesSnapshot = enemies.ToArray();
        for (int i = 0, count = enemiesSnapshot.Length; i < count; i++) {
            var enemy = enemiesSnapshot[i];
            if (!enemy.isCellActive) {
                enemy.Despawn();
            }
        }
    }

    public void OnGridCellReset() {
        isCellActive = false;
    }
}
