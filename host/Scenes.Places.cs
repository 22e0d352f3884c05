// The cave and Kit Cat's smithy (issue 12): subscenes pushed over the world map.
using UnityEngine;
using static Unity;

public static partial class Scenes
{
    public static void RegisterPlaces()
    {
        UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Cave_01", s => Cave());
        UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Kitcat_smithy", s => KitCatSmithy());
    }

    // A subscene's root (tagged Scene) and its SceneInfo (tagged SceneSettings) with the player's start.
    static GameObject Subscene(string name, out GameObject settings, params System.Type[] components)
    {
        var root = new GameObject(name, components) { tag = "Scene" };
        settings = Child(root, "SceneSettings", typeof(SceneInfo));
        settings.tag = "SceneSettings";
        var info = settings.GetComponent<SceneInfo>();
        info.playerStartingPoint = Child(settings, "PlayerStart").transform;
        info.playerStartingPoint.position = new Vector3(0f, -2f, 0f);
        return root;
    }

    static void Cave()
    {
        var root = Subscene("Cave_01", out var settings, typeof(CaveInit));
        var spawners = Child(settings, "spawnerContainer");
        var chests = Child(settings, "chestTriggerContainer");
        Wire(settings.GetComponent<SceneInfo>(), "spawnerContainer", spawners);
        Wire(settings.GetComponent<SceneInfo>(), "chestTriggerContainer", chests);
        Trigger<CaveExitTrigger>(settings, "cave_01_exit", new Vector3(0f, -3f, 0f));
        Spawner(spawners, "cave_01_spawner", "ratty", false, 2, new Vector3(0f, 1f, 0f)).respawnTime = 0;
        WorldChest(chests, "cave_01_chest", ChestType.Regular, "chest_regular", new Vector3(2f, -2f, 0f));
        Fill(root);
    }

    static void KitCatSmithy()
    {
        var root = Subscene("Kitcat_smithy", out var settings);
        Trigger<KitCatTrigger>(settings, "kitcat_exit_trigger", new Vector3(0f, -3f, 0f));
        Trigger<KitCatNpcTrigger>(settings, "kitcat_npc_trigger", new Vector3(0f, 2f, 0f));
        var chests = Child(settings, "chestTriggerContainer");
        Wire(settings.GetComponent<SceneInfo>(), "chestTriggerContainer", chests);
        WorldChest(chests, "kitcat_chest", ChestType.Regular, "chest_regular", new Vector3(2f, 0f, 0f));
        Fill(root);
    }
}
