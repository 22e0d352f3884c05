// The boot scene: the Game object with its managers, the player, the spirit, the camera, and the asset values.
using System;
using System.Collections.Generic;
using Com.LuisPedroFonseca.ProCamera2D;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Unity;

public static partial class Boot
{
    // Rewired's input manager data: action id, name, map categories (2 world map, 3 inventory, 4 UI, 5 minimap,
    // 8 confirmation, 10 system menu, 11 skill equip).
    public static readonly (int id, string name, int[] categories)[] Actions =
    {
        (0, "horizontal", [2]), (1, "vertical", [2]), (2, "attack", [2]), (12, "skill1", [2]), (13, "skill2", [2]),
        (14, "skill3", [2]), (15, "skill4", [2]), (16, "Interact", [2]), (17, "inventory", [2, 3]), (18, "minimap", [2, 5]),
        (22, "enter", [4]), (23, "up", [4]), (24, "right", [4]), (25, "down", [4]), (26, "left", [4]), (27, "cancel", [4]),
        (29, "pageleft", [4]), (30, "pageright", [4]), (31, "pageleft2", [4]), (32, "pageright2", [4]),
        (33, "yes", [8]), (34, "no", [8]), (36, "dash", [2]), (37, "systemup", [10]), (38, "systemdown", [10]),
        (39, "systementer", [10]), (40, "system", [2, 10]), (41, "fly", [2]), (46, "equipskill1", [11]), (47, "equipskill2", [11]),
        (48, "equipskill3", [11]), (49, "equipskill4", [11]), (50, "cancelequip", [11]), (51, "sort", [3]), (54, "square", [4]),
    };

    // Rewired's joystick data: the pads `connect` plugs in, both dual-analog gamepads, by hardware GUID.
    public static readonly Dictionary<string, Guid> Pads = new Dictionary<string, Guid>
    {
        { "xbox", new Guid("0a000000-0000-0000-0000-00000000a001") }, { "ds4", new Guid("0a000000-0000-0000-0000-00000000a002") },
    };

    /// <summary>
    /// The Rewired actions are defined and the scenes registered before the first scene is loaded.
    /// </summary>
    public static void Start()
    {
        // Each tuple becomes one action. For example, inventory (17) lives in both category 2 and
        // category 3.
        foreach (var a in Actions) ReInput.DefineAction(a.id, a.name, a.categories);
        Scenes.Register();
        SceneManager.LoadScene("Cutscene_Gardaro");
    }

    // The boot scene's Game object (Unity's Game prefab); its components wake in this order.
    public static void BuildGame()
    {
        var go = new GameObject("Game");
        var localization = go.AddComponent<LocalizationManager>();
        var font = ScriptableObject.CreateInstance<TMP_FontAsset>();
        var languages = ScriptableObject.CreateInstance<LocalizationSettings>();
        // The localization lists are index-aligned: entry 0 of every list is English and entry 1
        // is French.
        languages.LanguageCodes = new List<string> { "en", "fr" };
        languages.TextData = new List<string> { "Data/CSV/strings.en", "Data/CSV/strings.fr" };
        // Both languages, and both the primary and secondary slots, use the same single font
        // asset.
        languages.PrimaryFonts = new List<TMP_FontAsset> { font, font };
        languages.SecondaryFonts = new List<TMP_FontAsset> { font, font };
        languages.LanguageIcons = new List<Sprite> { new Sprite { name = "en" }, new Sprite { name = "fr" } };
        languages.TitleSprites = new List<Sprite> { new Sprite { name = "title_en" }, new Sprite { name = "title_fr" } };
        Wire(localization, "primaryFontAsset", font);
        Wire(localization, "secondaryFontAsset", font);
        Wire(localization, "defaultLocalizationSettings", languages);
        // The default and the telsalor settings receive the very same settings object.
        Wire(localization, "telsalorLocalizationSettings", languages);

        var game = go.AddComponent<Game>();
        var sceneManager = go.AddComponent<SceneStackManager>();
        var enemies = go.AddComponent<EnemyManager>();
        go.AddComponent<AIBehaviourManager>();
        go.AddComponent<QuestManager>();
        go.AddComponent<TownManager>();
        var npcs = go.AddComponent<NPCManager>();
        var skills = go.AddComponent<SkillManager>();
        go.AddComponent<ChestManager>();
        var equip = go.AddComponent<PlayerEquip>();
        go.AddComponent<EquipmentManager>();
        go.AddComponent<EffectManager>();
        var worldMap = go.AddComponent<WorldMapManager_v2>();
        go.AddComponent<PlayerManager>();
        go.AddComponent<CombatManager_v2>();

        // GameData writes its inspector values into the gameData that Game already holds.
        GameData(game.gameData);
        game.staticGameData.values = Values();
        Wire(game, "rewiredPrefab", Prefabs.Rewired());
        Wire(game, "m_GuiSystemPrefab", Prefabs.GuiSystem());
        // The ids and the portrait prefabs are parallel arrays in the same order: spirit, mage,
        // kitcat.
        Wire(npcs, "ids", new[] { "spirit", "mage", "kitcat" });
        Wire(npcs, "prefabs", new[] { Prefabs.Portrait("spirit"), Prefabs.Portrait("mage"), Prefabs.Portrait("kitcat") });
        var skillIds = new List<string> { "flamepurr", "lightnyan", "freezepaw", "healing_paw", "purrserk", "astropaw", "cattrap", "cattrap_enemy" };
        Wire(skills, "skillIds", skillIds);
        // The icons are built from the same list, so icon i is a sprite named after skill id i.
        // For example, icon 0 is named flamepurr.
        Wire(skills, "skillIcons", skillIds.ConvertAll(id => new Sprite { name = id }));
        Wire(enemies, "enemyIds", new List<string> { "ratty", "cat_mage" });
        // The cat_mage entry names cattrap_enemy, an id that is also in the skill list above.
        // Ratty passes null in that place.
        Wire(enemies, "enemyDataAssets", new List<StaticEnemyData> { Prefabs.Enemy("ratty", "Ratty", 20, 5, 0, 10, null), Prefabs.Enemy("cat_mage", "CatMage", 30, 6, 8, 15, "cattrap_enemy") });
        // Each marker prefab carries its own marker component type.
        Wire(worldMap, "metaMarkerPrefab", Prefabs.Marker("MetaMarker", typeof(MetaMarker)));
        Wire(worldMap, "questMetaMarkerPrefab", Prefabs.Marker("QuestMetaMarker", typeof(QuestMetaMarker)));
        Wire(worldMap, "infoMetaMarkerPrefab", Prefabs.Marker("InfoMetaMarker", typeof(InfoMetaMarker)));
        Wire(worldMap, "caveMetaMarkerPrefab", Prefabs.Marker("CaveMetaMarker", typeof(CaveMetaMarker)));

        var audio = Child(go, "AudioManager", typeof(AudioManager));
        Wire(audio.GetComponent<AudioManager>(), "clipInfos", Prefabs.Clips());
        var mew = Child(go, "MewGameManager", typeof(MewGameManager)).GetComponent<MewGameManager>();
        // The three modifier arrays below are all derived from this one array, so index i always
        // refers to the same modifier.
        var mods = new[] { "MEW_MOD_FURRY_ARMORED", "MEW_MOD_LEVEL_ONE", "MEW_MOD_NAKED_CAT", "MEW_MOD_NINE_LIVES", "MEW_MOD_STRONGER_ENEMIES" };
        Wire(mew, "modifierNameKeys", mods);
        // Each description key is the name key with "_DESC" appended. For example,
        // MEW_MOD_NINE_LIVES gives MEW_MOD_NINE_LIVES_DESC.
        Wire(mew, "modifierDescKeys", Array.ConvertAll(mods, k => k + "_DESC"));
        Wire(mew, "modifierIcons", Array.ConvertAll(mods, k => new Sprite { name = k }));
        Wire(game, "m_TouchLayerManager", Child(go, "TouchLayerManager", typeof(TouchLayerManager)).GetComponent<TouchLayerManager>());

        // A single camera object holds the camera, the audio listener, the controller,
        // ProCamera2D, its shake and the screen overlay.
        var camera = Child(go, "WorldCamera", typeof(Camera), typeof(AudioListener), typeof(CameraController), typeof(ProCamera2D), typeof(ProCamera2DShake), typeof(UnityStandardAssets.ImageEffects.ScreenOverlay));
        Wire(game, "m_WorldCamera", camera.GetComponent<Camera>());
        Wire(game, "m_CameraController", camera.GetComponent<CameraController>());
        // The controller is pointed at the Camera component on its own object.
        Wire(camera.GetComponent<CameraController>(), "m_Camera", camera.GetComponent<Camera>());
        var shake = camera.GetComponent<ProCamera2DShake>();
        // The shake gets one preset of 0.5 duration, strength 0.2 on both axes and vibrato 15. It
        // also gets one constant preset of strength 0.05 and vibrato 10.
        shake.shakePresets.Add(new ProCamera2DShake.Preset { duration = 0.5f, strength = new Vector2(0.2f, 0.2f), vibrato = 15 });
        shake.constantPresets.Add(new ProCamera2DShake.Preset { strength = new Vector2(0.05f, 0.05f), vibrato = 10 });
        // The wind and the dust stay with the camera in caves too (their scripts stop and start them).
        Child(camera, "WindStreaks", typeof(ParticleSystem), typeof(WindStreaks));
        Child(camera, "DustParticles", typeof(ParticleSystem), typeof(DustParticles));

        // Player builds the whole player hierarchy before its transform is added as a camera
        // target.
        var player = Player(go);
        camera.GetComponent<ProCamera2D>().CameraTargets.Add(player.transform);
        Wire(game, "m_Player", player);
        // This path exists only after Player has built Container/Parts. Passing true also gathers
        // renderers on inactive children.
        var parts = player.transform.Find("Container/Parts").GetComponentsInChildren<SpriteRenderer>(true);
        Wire(equip, "m_Parts", parts);
        var spirit = Child(go, "Spirit", typeof(Spirit));
        // The spirit's animator lives on its Body child, not on the Spirit object itself.
        Child(spirit, "Body", typeof(SpriteRenderer), typeof(Animator)).GetComponent<Animator>().runtimeAnimatorController = Animators.Spirit();
        Wire(game, "m_Spirit", spirit.GetComponent<Spirit>());

        var vfx = Child(go, "VFXSystem", typeof(VFXSystem)).GetComponent<VFXSystem>();
        Prefabs.Vfx(vfx);
        var text = Child(go, "CombatTextSystem", typeof(CombatTextSystem));
        Wire(text.GetComponent<CombatTextSystem>(), "textPrefabs", Prefabs.CombatTexts());

        var overlay = Child(go, "Overlay", typeof(RectTransform), typeof(Canvas));
        Child(overlay, "Notifications", typeof(NotificationSystem));
        var transition = Child(overlay, "SceneTransition", typeof(Image), typeof(SceneTransition));
        // Four texts are created: i = 0 reads "Loading" and i = 1 to 3 each read ".". That shows
        // "Loading" followed by three dots.
        for (int i = 0; i < 4; i++) Child(transition, "Loading" + i, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = i == 0 ? "Loading" : ".";
        // The scene stack manager's effect is the SceneTransition on the overlay.
        Wire(sceneManager, "effect", transition.GetComponent<SceneTransition>());
        Child(overlay, "FPSText", typeof(TextMeshProUGUI), typeof(FPSText));
        // CombatParts looks up the CombatTextSystem with GetComponentInChildren, so it must run
        // after that child was added above. Run earlier, its settings lookup would have no
        // component to find.
        Prefabs.CombatParts(go);
        // Fill runs last, once every child above exists.
        Fill(go);
    }

    static Player Player(GameObject parent)
    {
        // The player carries its rigidbody, its circle collider and its trigger on the root
        // object.
        var go = Child(parent, "Player", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Player), typeof(PlayerTrigger));
        go.layer = LayerMask.NameToLayer("PlayerMover");
        var player = go.GetComponent<Player>();
        player.rb = go.GetComponent<Rigidbody2D>();
        player.rbSpace = go.GetComponent<CircleCollider2D>();
        // The physical collider is small (0.1), separate from the larger areas added below.
        player.rbSpace.radius = 0.1f;
        var container = Child(go, "Container");
        Wire(player, "playerContainer", container);
        var body = Child(container, "Body", typeof(SpriteRenderer), typeof(Animator), typeof(AnimationEventHandler));
        body.GetComponent<Animator>().runtimeAnimatorController = Animators.Player();
        Wire(player, "animator", body.GetComponent<Animator>());
        Prefabs.Parts(Child(container, "Parts"));
        // The last argument is the area's radius, as AttackArea's parameter shows. The hit box
        // (0.15) is the only area on its own PlayerHitBox layer; the collector (0.4), attack range
        // (0.4) and charge range (1) all sit on Default.
        player.hitBox = Area(go, "HitBox", "PlayerHitBox", 0.15f);
        player.collector = Area(go, "Collector", "Default", 0.4f);
        player.attackRange = Area(go, "AttackRange", "Default", 0.4f);
        player.chargeRange = Area(go, "ChargeRange", "Default", 1f);
        // The player's attack area has radius 0.3 and is masked to the enemy side.
        player.attack = Prefabs.AttackArea(go, 0.3f, Attack.Mask.Enemy);
        var marker = Child(go, "MoveMarker");
        Wire(player, "playerMoveMarker", marker);
        // The move marker's sprite renderer lives on a Sprite child of the marker.
        Wire(player, "playerMoveMarkerSprite", Child(marker, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
        return player;
    }

    // The Game prefab's GameData inspector values; Unity's serializer makes the rest.
    static void GameData(GameData data)
    {
        var p = data.player;
        p.progression.level.Value = 1;
        // The base attack speed is 100, alongside an attack time of 0.5.
        p.combat.baseAttackSpeed.Value = 100;
        p.combat.baseAttackTime.Value = 0.5f;
        p.combat.defenceRegenTime.Value = 1;
        // The defence regen delay of 3 is paired with a regen time of 1.
        p.combat.defenceRegenDelay.Value = 3;
        p.worldmap.acceleration.Value = 20;
        p.worldmap.deceleration.Value = 20;
        // Four equippable skills matches the four skill and equipskill actions defined in Actions.
        p.skills.maxEquippable.Value = 4;
        data.system.ShowMetaMarkers.Value = true;
        data.system.ShowObjectiveTrackers.Value = true;
    }

    // The GameValues asset.
    static GameValues Values()
    {
        var v = ScriptableObject.CreateInstance<GameValues>();
        // All five camera profiles get the same field of view (60) and UI scale (1).
        foreach (var c in new[] { v.pcCamera, v.smallMobileCamera, v.largeMobileCamera, v.switchConsoleCamera, v.switchHandheldCamera })
        {
            c.fieldOfView = 60;
            c.uiScale = 1;
        }
        v.config.touchAttackMoveDelay = 0.2f;
        // The chest costs are regular 100, gold 500 and cosmetic 1000.
        v.chestCost = new GameValues.ChestCost { regular = 100, gold = 500, cosmetic = 1000 };
        // The three shake levels step up together: 0.1/0.1/10, 0.2/0.2/15 and 0.3/0.3/20.
        v.cameraShake.light = Shake(0.1f, 0.1f, 10);
        v.cameraShake.medium = Shake(0.2f, 0.2f, 15);
        v.cameraShake.strong = Shake(0.3f, 0.3f, 20);
        var s = v.playerStats;
        s.chargeDistance = 0.5f;
        s.baseHealth = 50;
        s.baseAttack = 10;
        s.baseMagic = 10;
        // This chained assignment sets all three per-level multipliers to 0.1.
        s.healthMultiplierPerLevel = s.attackMultiplierPerLevel = s.magicMultiplierPerLevel = 0.1f;
        s.baseMana = 10;
        s.maxMana = 50;
        s.levelToMana = 5;
        v.visuals.playerOnHitAnim.interval = 0.1f;
        v.visuals.enemyOnHitShake = new GameValues.EnemyOnHitShake { duration = 0.2f, strength = new Vector3(0.1f, 0.1f, 0), vibrato = 10 };
        v.visuals.enemyOnHitPushback = new GameValues.EnemyOnHitPushback { interval = 0.1f, duration = 0.2f, force = 1 };
        v.tints = new GameValues.Tints { hitEffectTint = Color.white, coldEffectTint = Color.white, burnEffectTint = Color.white, cattrapEffectTint = Color.white, lowHealthEffectTint = Color.white, buttonHighlightTint = Color.white, tabSelectedTint = Color.white };
        v.typography = new GameValues.Typography { goldTextColor = Color.yellow, expTextColor = Color.white, greenTextColor = Color.green, brownTextColor = Color.white, redTextColor = Color.red, lightGreenTextColor = Color.green, mediumGreenTextColor = Color.green, lightBrownTextColor = Color.white };
        v.colors.overworldBackgroundColor = new Color(0.4f, 0.7f, 0.4f);
        // The cave, dungeon and ice cave backgrounds all share one dark colour.
        v.colors.caveBackgroundColor = v.colors.dungeonBackgroundColor = v.colors.iceCaveBackgroundColor = new Color(0.2f, 0.2f, 0.25f);
        v.colors.arcaneTempleBackgroundColor = v.colors.kitsBackgroundColor = Color.white;
        v.panelSystem.panelFadeTime = 0.25f;
        v.materials.enemyBodySpriteMaterial = new Material();
        // The Mew config doubles enemy HP, attack, magic and gold, and grants nine lives.
        v.mewGameConfig = new GameValues.MewGameConfig { enemyHpMultiplier = 2, enemyAttackMultiplier = 2, enemyMagicMultiplier = 2, numberOfLives = 9, goldMultiplier = 2, goldRewardPerMod = 500, expRewardPerMod = 500 };
        return v;
    }

    /// <summary>
    /// A single strength fills both x and y, and z stays 0. For example, Shake(0.2f, 0.2f, 15)
    /// gives strength (0.2, 0.2, 0).
    /// </summary>
    static GameValues.CameraShake.Settings Shake(float duration, float strength, int vibrato) =>
        new GameValues.CameraShake.Settings { duration = duration, strength = new Vector3(strength, strength, 0), vibrato = vibrato };
}
