// The cave and Kit Cat's smithy: subscenes pushed over the world map.
using UnityEngine;
using static Unity;

public static partial class Scenes
{
    /// <summary>
    /// Each builder is keyed by the scene name and ignores the lambda's argument.
    /// </summary>
    public static void RegisterPlaces()
    {
        UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Cave_01", s => Cave());
        UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Kitcat_smithy", s => KitCatSmithy());
    }

    static void Cave()
    {
        // The cave's root starts at SubsceneStart and carries CaveInit; spawners and chests go in
        // their own containers under settings.
        var root = SceneRoot("Cave_01", SubsceneStart, out var settings, typeof(CaveInit));
        var spawners = Container(settings, "spawnerContainer");
        var chests = Container(settings, "chestTriggerContainer");
        Trigger<CaveExitTrigger>(settings, "cave_01_exit", new Vector3(0f, -3f, 0f));
        // Two ratty at (0, 1); respawnTime is set on the spawner that Spawner returns.
        Spawner(spawners, "cave_01_spawner", "ratty", false, 2, new Vector3(0f, 1f, 0f)).respawnTime = 0;
        WorldChest(chests, "cave_01_chest", ChestType.Regular, "chest_regular", new Vector3(2f, -2f, 0f));
        // Fill runs last, once every child exists.
        Fill(root);
    }

    static void KitCatSmithy()
    {
        // Unlike the cave, the smithy's root gets no extra script.
        var root = SceneRoot("Kitcat_smithy", SubsceneStart, out var settings);
        Trigger<KitCatTrigger>(settings, "kitcat_exit_trigger", new Vector3(0f, -3f, 0f));
        // The NPC trigger sits above the start at y 2, the exit below it at y -3.
        Trigger<KitCatNpcTrigger>(settings, "kitcat_npc_trigger", new Vector3(0f, 2f, 0f));
        var chests = Container(settings, "chestTriggerContainer");
        WorldChest(chests, "kitcat_chest", ChestType.Regular, "chest_regular", new Vector3(2f, 0f, 0f));
        Fill(root);
    }
}
