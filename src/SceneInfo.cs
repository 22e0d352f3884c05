/*
 * Describes one loaded scene: its background color, player start point, quest id and world grid
 * settings, plus the triggers, spawners and quest objects it contains. At Start it fills several
 * arrays by searching container children, then publishes SCENE_INFO_LOADED on Game.gameStream with
 * itself as info. OnDestroy publishes SCENE_INFO_UNLOADED the same way, so listeners can pair the
 * two events by reference.
 */
using UnityEngine;

public class SceneInfo : MonoBehaviour
{
    public Color backgroundColor;
    public Transform playerStartingPoint;
    public string questId;
    [SerializeField]
    private GameObject questTriggerContainer;
    public ObjectiveTrigger[] questTriggers;
    [SerializeField]
    private GameObject spawnerContainer;
    public EnemySpawner[] spawners;
    [SerializeField]
    private GameObject caveTriggerContainer;
    public CaveTrigger[] caveTriggers;
    [SerializeField]
    private GameObject chestTriggerContainer;
    public ChestTrigger[] chestTriggers;
    [SerializeField]
    private GameObject collectibleSpawnerContainer;
    public CollectibleSpawner[] collectibleTriggers;
    [SerializeField]
    private GameObject questObjectContainer;
    public QuestObject[] questObjects;
    public GameTrigger[] gameTriggers;
    
    public bool usesWorldGrid;
    public WorldGridSettings worldGridSettings;

    private void Start()
    {
        // Passing true includes inactive children. Every container searched here must be assigned,
        // or Start throws before the event is published. questTriggers and caveTriggers are not
        // searched and keep their inspector values.
        spawners = spawnerContainer.GetComponentsInChildren<EnemySpawner>(true);
        chestTriggers = chestTriggerContainer.GetComponentsInChildren<ChestTrigger>(true);
        collectibleTriggers = collectibleSpawnerContainer.GetComponentsInChildren<CollectibleSpawner>(true);
        questObjects = questObjectContainer.GetComponentsInChildren<QuestObject>(true);
        // This search starts from this object itself, not from a container.
        gameTriggers = GetComponentsInChildren<GameTrigger>(true);

        Game.gameStream.Publish(new SystemEvent()
        {
            type = SystemEvent.EventType.SCENE_INFO_LOADED,
            info = this
        });
    }

    private void OnDestroy()
    {
        Game.gameStream.Publish(new SystemEvent()
        {
            type = SystemEvent.EventType.SCENE_INFO_UNLOADED,
            info = this
        });
    }
}
