// The world map's places and ambience: triggers other jobs walk to, and the world's looks.
// Positions (player starts at 0,0): town_01_trigger (0,3), cave_01_trigger (0,-3), monument_01_trigger (3,-3),
// temple_trigger (-3,-3) (healing_paw), the temples of lightnyan (-10,2), purrserk (-10,-2), astropaw (10,2) and cattrap (10,-2),
// kitcat_trigger (3,3), world_chest_gold (6,-2), world_chest_coins (-6,-2), watchtower_01_trigger (6,3);
// from Scenes.cs: catnap_trigger (-2,0), mq001_goto_trigger (3,0), mq012_goto_trigger (-3,2).
// South: tree (0,-4.5), roof (0,-5.5), sign (0,-7), the shore's ambience (y -6.8..-7.6), a land boundary (y -8.1..-9.1)
// and the lake below it (walkable with WaterWalking, or flying).
using System;
using System.Collections.Generic;
using UnityEngine;
using static Unity;

public static partial class Scenes
{
    /// <summary>
    /// Every trigger goes through Trigger, which gives it a circle collider of radius 0.5 and a
    /// triggerId equal to its object name. The triggers hang under the settings object, and the
    /// looks go on that object's parent.
    /// </summary>
    static void WorldMapPlaces(GameObject settings)
    {
        Trigger<TownTrigger>(settings, "town_01_trigger", new Vector3(0f, 3f, 0f)).townId = "town_01";
        Trigger<CaveTrigger>(settings, "cave_01_trigger", new Vector3(0f, -3f, 0f)).caveId = "Cave_01";
        // A message trigger needs both a message id and a meta type. The watchtower below sets the
        // same pair with MetaType.WatchTower.
        var monument = Trigger<MessageTrigger>(settings, "monument_01_trigger", new Vector3(3f, -3f, 0f));
        monument.messageTriggerId = "monument_01";
        monument.metaType = MetaType.Monument;
        // The healing_paw temple keeps the plain name temple_trigger, unlike the four below, whose
        // names are built from their skill.
        Trigger<ArcaneTempleTrigger>(settings, "temple_trigger", new Vector3(-3f, -3f, 0f)).skillId = "healing_paw";
        // Each tuple gives the name "temple_" + skill + "_trigger". For example, ("purrserk", -10,
        // -2) becomes temple_purrserk_trigger at (-10, -2) with skillId purrserk, so the four
        // temples sit at x ±10 and y ±2.
        foreach (var (skill, x, y) in new[] { ("lightnyan", -10f, 2f), ("purrserk", -10f, -2f), ("astropaw", 10f, 2f), ("cattrap", 10f, -2f) })
            Trigger<ArcaneTempleTrigger>(settings, "temple_" + skill + "_trigger", new Vector3(x, y, 0f)).skillId = skill;
        Trigger<KitCatTrigger>(settings, "kitcat_trigger", new Vector3(3f, 3f, 0f));
        WorldChest(settings, "world_chest_gold", ChestType.Gold, "chest_gold", new Vector3(6f, -2f, 0f));
        // The coins chest is of type Invisible, yet WorldChest still gives it the Sprite and
        // Shadow renderers.
        WorldChest(settings, "world_chest_coins", ChestType.Invisible, "chest_coins", new Vector3(-6f, -2f, 0f));
        var watchtower = Trigger<MessageTrigger>(settings, "watchtower_01_trigger", new Vector3(6f, 3f, 0f));
        watchtower.messageTriggerId = "watchtower_01";
        watchtower.metaType = MetaType.WatchTower;
        // Called last, once every trigger exists. SceneRoot makes SceneSettings a child of the
        // scene root, so settings.transform.parent is that root, and the looks become siblings of
        // SceneSettings rather than its children.
        WorldMapLooks(settings.transform.parent.gameObject);
    }

    // The looks: wandering cats, clouds, sparkles, a tree, a roof, a sign, the lake's shore and its sound.
    // The world grid's cells are 6.67 x 6.25 from (0, 0) towards +x and -y: the *_far objects sit two rows down.
    static void WorldMapLooks(GameObject root)
    {
        root.AddComponent<SortSprites>();
        // The near cat at y -1.5 stays in the first grid row. The far one at y -14 gives -14 /
        // 6.25 = 2.24, so it falls in row index 2.
        foreach (var (name, y) in new[] { ("wnpc_near", -1.5f), ("wnpc_far", -14f) })
            Npc(root, name).transform.position = new Vector3(1.5f, y, 0f);
        var clouds = Child(root, "Clouds", typeof(CloudManager));
        var cm = clouds.GetComponent<CloudManager>();
        (cm.moveDistance, cm.moveDuration, cm.minOpacity, cm.maxOpacity, cm.farYOffset, cm.minCooldown, cm.maxCooldown, cm.tFade) = (2f, 4f, 0.3f, 0.8f, 5f, 0.5f, 1f, 0.2f);
        // cloud_far at y -15 gives -15 / 6.25 = 2.4, which is also row index 2.
        foreach (var (name, y) in new[] { ("cloud_near", 1f), ("cloud_far", -15f) })
        {
            var cloud = Child(clouds, name, typeof(CloudRenderer));
            cloud.transform.position = new Vector3(-1f, y, 0f);
            var cr = cloud.GetComponent<CloudRenderer>();
            // The renderer's two sprite references are wired here to the Shadow and Cloud children
            // made in this loop, rather than being left for Fill.
            cr.cloudShadowSprite = Child(cloud, "Shadow", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            cr.cloudSprite = Child(cloud, "Cloud", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        }
        var sparkles = Child(root, "WaterSparkles", typeof(WaterSparkleManager));
        var wm = sparkles.GetComponent<WaterSparkleManager>();
        (wm.moveDistance, wm.moveDuration, wm.minCooldown, wm.maxCooldown, wm.tFade, wm.minScaleFactor) = (0.5f, 1f, 0.5f, 1f, 0.2f, 0.5f);
        // The only sparkle sits at (-2, -10), inside the water box, which spans y -8.5 to -17.5.
        Child(sparkles, "sparkle_01", typeof(SpriteRenderer)).transform.position = new Vector3(-2f, -10f, 0f);
        // The tree carries its own SpriteRenderer instead of a "Sprite" child, so it is positioned
        // directly rather than through Place.
        var tree = Child(root, "tree_01", typeof(EdgeCollider2D), typeof(TreeShakeTrigger), typeof(SpriteRenderer));
        tree.transform.position = new Vector3(0f, -4.5f, 0f);
        tree.GetComponent<SpriteRenderer>().sortingLayerName = SortingLayerNames.WorldAssets;
        // With true, Place adds a "Sprite" child. Look.World later reports these objects as shown
        // or hidden by whether the first child renderer's alpha is above 0.5.
        Place(Child(root, "roof_01", typeof(CircleCollider2D), typeof(HideSpriteTrigger)), new Vector3(0f, -5.5f, 0f), true);
        Place(Child(root, "sign_01", typeof(CircleCollider2D), typeof(ShowSpriteTrigger)), new Vector3(0f, -7f, 0f), true);
        // The label has no Sprite child from Place (false). Its text lives in a Text child that
        // holds Map_text.
        var label = Place(Child(root, "Felingard", typeof(SpriteRenderer)), new Vector3(-4f, -6f, 0f), false);
        Child(label, "Text", typeof(SpriteRenderer), typeof(Map_text));
        // The shore box is centred at y -7.2 with height 0.8, so it spans -6.8 to -7.6. At 40 wide
        // it covers x -20 to 20.
        var shore = Place(Child(root, "shore", typeof(BoxCollider2D), typeof(AmbienceTrigger)), new Vector3(0f, -7.2f, 0f), false);
        shore.GetComponent<BoxCollider2D>().size = new Vector2(40f, 0.8f);
        // Wire reaches soundId even if it is private or inherited. If the field is renamed, it
        // throws MissingFieldException.
        Wire(shore.GetComponent<AmbienceTrigger>(), "soundId", "sfx_forest_ambience");
        // Centred at -8.6 with height 1, the boundary spans -8.1 to -9.1. Its collider is left as
        // a solid box on the LandBoundary layer.
        var boundary = Place(Child(root, "LandBoundary", typeof(BoxCollider2D)), new Vector3(0f, -8.6f, 0f), false);
        boundary.layer = LayerMask.NameToLayer("LandBoundary");
        boundary.GetComponent<BoxCollider2D>().size = new Vector2(40f, 1f);
        // Centred at -13 with height 9, the water spans -8.5 to -17.5, overlapping the boundary's
        // lower half. As a trigger it stops nothing itself.
        var water = Place(Child(root, "Water", typeof(BoxCollider2D)), new Vector3(0f, -13f, 0f), false);
        water.layer = LayerMask.NameToLayer("Water");
        water.GetComponent<BoxCollider2D>().size = new Vector2(40f, 9f);
        water.GetComponent<BoxCollider2D>().isTrigger = true;
        // The flying mover's layer ignores LandBoundary, so a flying player can pass the boundary
        // onto the water.
        Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("PlayerMoverFlying"), LayerMask.NameToLayer("LandBoundary"));
        // The project's collision matrix: game triggers meet only the player's mover.
        for (int l = 0; l < 32; l++)
            if (l != LayerMask.NameToLayer(GameObjectLayer.PlayerMover) && l != LayerMask.NameToLayer(GameObjectLayer.PlayerMoverFlying))
                Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer(GameObjectLayer.GameTrigger), l);
    }

    // A wandering cat: its body (sprite and animator) in its container.
    static WNPC Npc(GameObject parent, string name)
    {
        // The resulting hierarchy is name > container > Body. The component is added last and then
        // gets its container through Wire by field name.
        var npc = Child(parent, name);
        var container = Child(npc, "container");
        Child(container, "Body", typeof(SpriteRenderer), typeof(Animator));
        var wnpc = npc.AddComponent<WNPC>();
        Wire(wnpc, "container", container);
        return wnpc;
    }

    /// <summary>
    /// Child parents the object without keeping world position, so the position set here is world
    /// space. The same object is returned for chaining.
    /// </summary>
    static GameObject Place(GameObject go, Vector3 position, bool sprite)
    {
        go.transform.position = position;
        if (sprite) Child(go, "Sprite", typeof(SpriteRenderer));
        return go;
    }

    // A chest: its sprite and its shadow are the first two renderers.
    public static ChestTrigger WorldChest(GameObject parent, string id, ChestType type, string pool, Vector3 position)
    {
        // The id is both the object name and the triggerId, with the default radius 0.5. The pool
        // id is stored as chestPoolId.
        var chest = Trigger<ChestTrigger>(parent, id, position);
        chest.type = type;
        chest.chestPoolId = pool;
        Child(chest.gameObject, "Sprite", typeof(SpriteRenderer));
        Child(chest.gameObject, "Shadow", typeof(SpriteRenderer));
        return chest;
    }
}

public static partial class Prefabs
{
    // A world marker: its script and the sprite it shows.
    public static GameObject Marker(string name, System.Type type)
    {
        // Prefab makes a template that is in no scene. The marker's sprite is a child named
        // Sprite.
        var go = Prefab(name, type);
        Child(go, "Sprite", typeof(SpriteRenderer));
        return go;
    }

    // The fade panel: its group fades the background; the game-over text and the lives counter fade in their own groups.
    static GameObject FadeWindow()
    {
        var go = Prefab("FadePanel", With(Panel, typeof(FadePanel)));
        var fade = go.GetComponent<FadePanel>();
        // These references are wired directly, so Fill later finds them set and builds no
        // placeholders for them. The text and the life counter are children of their own
        // CanvasGroups, so each fades with its group.
        fade.panel = go.GetComponent<CanvasGroup>();
        fade.background = Child(go, "background", typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>();
        fade.gameOverTextGroup = Child(go, "gameOverTextGroup", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        Child(fade.gameOverTextGroup.gameObject, "Text", typeof(TMPro.TextMeshProUGUI));
        fade.nineLivesGroup = Child(go, "nineLivesGroup", typeof(CanvasGroup)).GetComponent<CanvasGroup>();
        fade.lifeCounter = Child(fade.nineLivesGroup.gameObject, "lifeCounter", typeof(TMPro.TextMeshProUGUI)).GetComponent<TMPro.TextMeshProUGUI>();
        return go;
    }
}

// `look world`: the world map's state that is not text: camera, buttons, markers, tracker, streamed objects, looks, player animation.
public static partial class Look
{
    /// <summary>
    /// Invariant culture makes decimals print with a dot whatever the machine's locale.
    /// </summary>
    static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;

    /// <summary>
    /// "0.##" keeps at most two decimals and drops trailing zeros. For example, (1.5, -2, 0.333)
    /// prints as "(1.5, -2, 0.33)".
    /// </summary>
    static string F(Vector3 v) => string.Format(Inv, "({0:0.##}, {1:0.##}, {2:0.##})", v.x, v.y, v.z);

    /// <summary>
    /// Prints one camera line, five category lines and one animation line. It prints nothing when
    /// Game.instance is null.
    /// </summary>
    public static void World()
    {
        if (Game.instance == null) return;
        var shake = Com.LuisPedroFonseca.ProCamera2D.ProCamera2DShake.Instance;
        var player = Game.instance.player;
        // Shake strengths appear only while a shake is running. The paused and minimap flags are
        // added only when true.
        Console.WriteLine("camera: " + F(Game.instance.worldCamera.transform.position) + " fov " + Game.instance.worldCamera.fieldOfView
            + (shake.IsShaking ? " shake " + shake.LastStrength.x.ToString(Inv) : "")
            + (shake.IsConstantShaking ? " constant shake " + shake.LastConstantStrength.x.ToString(Inv) : "") + (Game.instance.IsPaused ? " paused" : "")
            + (Game.instance.gameData.system.IsMinimapOpened ? " minimap" : ""));
        // lines and parts are parallel: parts[i] collects the entries printed after lines[i]. An
        // empty category prints just its name and a colon.
        var lines = new[] { "button", "markers", "tracker", "nearby", "looks" };
        var parts = Array.ConvertAll(lines, _ => new List<string>());
        foreach (var go in Objects())
        {
            if (!go.activeInHierarchy) continue;
            if (go.GetComponent<WorldButton>() is WorldButton b && b.trigger != null) parts[0].Add(b.trigger.triggerId + " " + b.button.image.sprite?.name);
            // A marker counts only if its sprite object is active and not fully transparent. It is
            // listed under its parent's name.
            if (go.GetComponent<MetaMarker>() is MetaMarker m && m.sprite.gameObject.activeInHierarchy && m.sprite.color.a > 0f) parts[1].Add(go.transform.parent.name);
            // The tracker's z rotation is printed in whole degrees.
            if (go.name.StartsWith("ObjectiveTracker")) parts[2].Add(go.transform.localRotation.eulerAngles.z.ToString("0", Inv));
            // "nearby" lists grid elements whose cell is active.
            if (go.GetComponent<IWorldGridCellElement>() is IWorldGridCellElement e && e.cell != null && e.cell.isActive) parts[3].Add(go.name);
            if (go.GetComponent<HideSpriteTrigger>() != null || go.GetComponent<ShowSpriteTrigger>() != null || go.GetComponent<CloudRenderer>() != null)
                parts[4].Add(go.name + " " + (go.GetComponentInChildren<SpriteRenderer>().color.a > 0.5f ? "shown" : "hidden"));
            if (go.GetComponent<ParticleSystem>() is ParticleSystem ps && ps.isPlaying) parts[4].Add(go.name + " playing");
            // Trails are children of "VFX Trails" with an enabled animator. "X(Clone)" is listed
            // as "X trail", and the Contains check keeps same-named clones from being listed
            // twice.
            if (go.transform.parent?.name == "VFX Trails" && go.GetComponentInChildren<Animator>().enabled && !parts[4].Contains(go.name.Replace("(Clone)", " trail")))
                parts[4].Add(go.name.Replace("(Clone)", " trail"));
            // Only sounds that are playing and looping are listed, from every AudioSource on the
            // object.
            foreach (var a in go.GetComponents<AudioSource>()) if (a.isPlaying && a.loop) parts[4].Add("sound " + a.clip?.name);
        }
        for (int i = 0; i < lines.Length; i++) Console.WriteLine(lines[i] + ": " + string.Join(", ", parts[i]));
        var anim = player.GetComponentInChildren<Animator>();
        // Looks up the controller state whose name matches layer 0's current state. If none
        // matches, state is null and the name prints empty.
        var state = (anim.runtimeAnimatorController as AnimatorController).states.Find(s => anim.GetCurrentAnimatorStateInfo(0).IsName(s.name));
        Console.WriteLine("animation: " + state?.name + " layer " + LayerMask.LayerToName(player.gameObject.layer) + " unlocks "
            + Game.instance.gameData.player.meta.unlocks.Value + " checkpoint " + F(Game.instance.gameData.player.worldmap.lastCheckpoint.Value));
    }
}
