// The prefab templates the game instantiates (GUI, panels, markers, enemies, VFX, texts) and the asset lists.
using System;
using System.Collections.Generic;
using System.Reflection;
using Rewired.Data.Mapping;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Unity;

public static partial class Prefabs
{
    /// <summary>
    /// Every panel template starts from these components: the RectTransform makes each Child under
    /// it a UI object, and the CanvasGroup is the one a panel's "cg" field is wired to.
    /// </summary>
    static readonly Type[] Panel = { typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup) };

    /// <summary>
    /// Builds a new array with a's types first and then b's, leaving both inputs unchanged;
    /// With(Panel, typeof(X)) gives RectTransform, Canvas, CanvasGroup, X, and Prefab adds them in
    /// that order.
    /// </summary>
    static Type[] With(Type[] a, params Type[] b)
    {
        var all = new List<Type>(a);
        all.AddRange(b);
        return all.ToArray();
    }

    // Rewired's prefab: the InputHandler with the dual-analog gamepads' template, and the button glyphs.
    public static GameObject Rewired()
    {
        // One object holds both scripts; the lines below fill the input handler's template map
        // from Boot.Pads and the glyph table from the same pad names.
        var go = Prefab("Rewired Input Manager", typeof(InputHandler), typeof(ControllerGlyphs));
        var gamepads = ScriptableObject.CreateInstance<HardwareJoystickTemplateMap>();
        // The template map lists the guid of every pad in Boot.Pads.
        gamepads.joystickGuids.AddRange(Boot.Pads.Values);
        Wire(go.GetComponent<InputHandler>(), "dualAnalogGamepadMap", gamepads);
        Glyphs(go.GetComponent<ControllerGlyphs>());
        return go;
    }

    // ControllerGlyphs' table: the keyboard's glyphs first, then each pad's (the first pad's are the default ones);
    // the glyphs of element ids 6 and 7 (InputHandler.Button Bottom_Row_1 and _2).
    static void Glyphs(ControllerGlyphs glyphs)
    {
        // Each row is a controller name and the sprite names of its two glyphs; the name is both
        // the entry's name and the key looked up in Boot.Pads, and row order becomes table order.
        var rows = new[] { ("keyboard", "keyboard_e", "keyboard_esc"), ("xbox", "xbox_a", "xbox_b"), ("ds4", "ds4_cross", "ds4_circle") };
        // Both entry types are non-public nested types of ControllerGlyphs, so they are found by
        // reflection, made with Activator (true allows a non-public constructor) and set field by
        // field through Wire.
        var entryType = typeof(ControllerGlyphs).GetNestedType("ControllerEntry", BindingFlags.NonPublic);
        var glyphType = typeof(ControllerGlyphs).GetNestedType("GlyphEntry", BindingFlags.NonPublic);
        // Array.CreateInstance gives an array typed with the nested type, which the controllers
        // field needs and which this code cannot name directly.
        var entries = Array.CreateInstance(entryType, rows.Length);
        for (int i = 0; i < rows.Length; i++)
        {
            var (name, first, second) = rows[i];
            var entry = Activator.CreateInstance(entryType, true);
            Wire(entry, "name", name);
            // A row whose name is not a key of Boot.Pads gets no joystick map and sets neither
            // XboxMap nor DS4Map.
            if (Boot.Pads.TryGetValue(name, out var guid))
            {
                var map = ScriptableObject.CreateInstance<HardwareJoystickMap>();
                map.Guid = guid;
                Wire(entry, "joystick", map);
                // Any pad name other than "xbox" that has a guid is written to DS4Map.
                Wire(glyphs, name == "xbox" ? "XboxMap" : "DS4Map", map);
            }
            var list = Array.CreateInstance(glyphType, 2);
            foreach (var (index, sprite) in new[] { (0, first), (1, second) })
            {
                var glyph = Activator.CreateInstance(glyphType, true);
                // The element id is Bottom_Row_1 plus the index, so the row's first sprite goes to
                // Bottom_Row_1 and the second to the id right after it.
                Wire(glyph, "elementIdentifierId", (int)InputHandler.Button.Bottom_Row_1 + index);
                // The sprite holds nothing but its name, which is taken from the row.
                Wire(glyph, "glyph", new Sprite { name = sprite });
                list.SetValue(glyph, index);
            }
            Wire(entry, "glyphs", list);
            entries.SetValue(entry, i);
        }
        Wire(glyphs, "controllers", entries);
    }

    public static GameObject GuiSystem()
    {
        // The GuiSystem object gets two canvases that share one UI camera; the HUD, inventory,
        // panel system and skill orbs are built as separate templates and are reached only through
        // GuiSystem's prefab fields.
        var go = Prefab("GuiSystem", typeof(RectTransform), typeof(GuiSystem));
        var gui = go.GetComponent<GuiSystem>();
        var uiCamera = Child(go, "UICamera", typeof(Camera));
        var canvas = Child(go, "Canvas", typeof(Canvas), typeof(CanvasScaler)).GetComponent<Canvas>();
        CompleteBanner(canvas.gameObject);
        var canvas2 = Child(go, "Canvas2", typeof(Canvas)).GetComponent<Canvas>();
        // Both canvases render through the single UICamera child.
        canvas.worldCamera = canvas2.worldCamera = uiCamera.GetComponent<Camera>();
        Wire(gui, "m_Canvas", canvas);
        Wire(gui, "m_Canvas2", canvas2);

        var hud = Prefab("WorldMapHUD", typeof(RectTransform), typeof(CanvasGroup), typeof(CatQuest.UI.WorldMapHUD));
        var hudScript = hud.GetComponent<CatQuest.UI.WorldMapHUD>();
        var worldButton = Part("WorldButton", typeof(RectTransform), typeof(WorldButton)).GetComponent<WorldButton>();
        // Part has already run Fill on the button, so its filled references exist by the time this
        // Wire runs.
        Wire(worldButton.hint, "buttonId", InputHandler.Button.Bottom_Row_1);
        Wire(hudScript, "buttonPrefab", worldButton.gameObject);
        Wire(hudScript, "objectiveTrackerPrefab", Part("ObjectiveTracker", typeof(RectTransform), typeof(Image)));
        // These two fields are wired before Fill runs further down, and Fill skips any field that
        // is already set, so it does not make a second combat group.
        var combatGroup = Child(hud, "m_CombatGroupTransform", typeof(CanvasGroup));
        Child(combatGroup, "CombatStats");
        Wire(hudScript, "m_CombatGroupTransform", combatGroup.transform);
        Wire(hudScript, "m_CombatStatsGroup", combatGroup.GetComponent<CanvasGroup>());
        CombatHud(hud);
        SystemHud(hud);
        // Fill runs after all the hand-built children, so it only makes children for fields that
        // are still unset; it then recurses into every child (GoldCounter, CombatStats and the
        // rest) down to depth 8.
        Fill(hud);
        // Its groups: the level emblem (level, emblem button, the xp bar's group) and the side quest's title in the top left
        // corner, the level-up stats by the player, the inventory button and the gold counter top right, the minimap and
        // fly buttons bottom right.
        Into(hud, "m_LevelUpCanvasGroup", "m_LevelUpProgressBar");
        // Groups are filled innermost first. Into finds parts only among hud's direct children, so
        // m_LevelUpCanvasGroup must already hold its bar when it moves in here, and this group
        // must move into m_TopLeftGroup only after it is filled.
        Into(hud, "m_LevelEmblemGroup", "m_LevelText", "m_LevelUpEmblem", "m_LevelUpCanvasGroup");
        Into(hud, "m_TopLeftGroup", "m_LevelEmblemGroup", "SideQuestTitle");
        Into(hud, "m_LevelStatsGroup", "m_StatHp", "m_StatAtk", "m_StatMag");
        Into(hud, "m_TopRightGroup", "m_InventoryButton", "GoldCounter");
        Into(hud, "m_BottomRightGroup", "m_MinimapButton", "m_FlyingButton");
        Wire(gui, "m_WorldMapHudPrefab", hud);

        var inventory = Prefab("InventoryWindow", typeof(RectTransform), typeof(CanvasGroup), typeof(InventoryWindow));
        Child(inventory, "m_PlayerEquip", typeof(Animator), typeof(PlayerEquip));
        var tabs = Child(inventory, "m_TabsController", typeof(TabsController));
        // The tab views and detail views are direct children of the inventory, not of the tabs
        // controller; each Tab button is a child of m_TabsController.
        Wire(tabs.GetComponent<TabsController>(), "m_TabInfos", new[]
        {
            Tab(tabs, 0, Child(inventory, "equipmentTabView", typeof(EquipmentTabView)), Child(inventory, "EquipmentDetailView", typeof(EquipmentDetailView))),
            Tab(tabs, 1, Child(inventory, "skillTabView", typeof(SkillTabView)), Child(inventory, "SkillDetailView", typeof(SkillDetailView))),
        });
        var window = inventory.GetComponent<InventoryWindow>();
        // The views just created are found again by component; passing true also searches inactive
        // children.
        Wire(window, "m_PlayerEquip", inventory.GetComponentInChildren<PlayerEquip>(true));
        Wire(window, "m_TabsController", tabs.GetComponent<TabsController>());
        Wire(window, "equipmentTabView", inventory.GetComponentInChildren<EquipmentTabView>(true));
        Wire(window, "skillTabView", inventory.GetComponentInChildren<SkillTabView>(true));
        SkillTab(inventory);
        GearTab(inventory);
        // SkillTab and GearTab add their parts before Fill, so Fill only covers what they leave
        // unset.
        Fill(inventory);
        Wire(gui, "m_InventoryWindowPrefab", inventory);

        Wire(gui, "m_PanelSystemPrefab", PanelSystem());

        var skills = Prefab("SkillUI", typeof(RectTransform), typeof(SkillOrbController));
        foreach (var page in new[] { "pageOne", "pageTwo" })
        {
            var p = Child(skills, page);
            // Each page gets three orbs, and each orb holds a masked button; they are built before
            // Fill, so Fill then fills each SkillOrb's remaining fields.
            for (int i = 0; i < 3; i++) Child(Child(Child(p, "SkillOrb" + i, typeof(Image), typeof(SkillOrb)), "Mask", typeof(RectMask2D)), "Button", typeof(Image), typeof(Button));
        }
        // Find with a plain name searches direct children only, which is where both pages were
        // created.
        Wire(skills.GetComponent<SkillOrbController>(), "pageOne", skills.transform.Find("pageOne").gameObject);
        Wire(skills.GetComponent<SkillOrbController>(), "pageTwo", skills.transform.Find("pageTwo").gameObject);
        Fill(skills);
        Wire(gui, "m_SkillUIPrefab", skills);
        return go;
    }

    static TabInfo Tab(GameObject tabs, int id, GameObject view, GameObject detail)
    {
        var tab = Child(tabs, "Tab" + id, typeof(CanvasGroup), typeof(Image), typeof(Button), typeof(InventoryTabWidget));
        // The casts to RectTransform hold because Child gives a RectTransform to any child of a UI
        // object, and the inventory has one; buttonId repeats the id used in the tab's name.
        return new TabInfo { button = tab.GetComponent<Button>(), buttonId = id, view = (RectTransform)view.transform, detailView = (RectTransform)detail.transform, tab = tab.GetComponent<InventoryTabWidget>() };
    }

    static GameObject PanelSystem()
    {
        var go = Prefab("PanelSystem", typeof(RectTransform), typeof(PanelSystem));
        var ps = go.GetComponent<PanelSystem>();
        var town = Window("TownPanel", typeof(TownPanel)).GetComponent<TownPanel>();
        // Fill skips every field whose name contains "prefab", so the list item template must be
        // wired by hand even though Window has already run Fill on the town panel.
        Wire(town, "questListItemPrefab", Part("QuestListItem", typeof(RectTransform), typeof(QuestListItem2)));
        TownLayout(town);
        Wire(ps, "townPanelPrefab", town.gameObject);
        Wire(ps, "messagePanelPrefab", Window("MessagePanel", typeof(MessagePanel)));
        Wire(ps, "dialogPanelPrefab", Window("DialogPanel", typeof(DialogPanel2)));
        Wire(ps, "fadePanelPrefab", FadeWindow());
        Wire(ps, "rewardPanelPrefab", Window("RewardPanel", typeof(RewardPanel)));
        Wire(ps, "confirmationPanelPrefab", Window("ConfirmationPanel", typeof(ConfirmationPanel)));
        Wire(ps, "chestPanelPrefab", OpeningWindow("ChestPanel", typeof(ChestPanel)));
        Wire(ps, "itemRewardPanelPrefab", ItemRewardPanel());
        Wire(ps, "textPanelPrefab", Window("TextPanel", typeof(TextPanel)));
        // The quest-complete stamp: the Play trigger runs it once, and it ends with the animation event.
        var stamp = Window("QuestCompletePanel", typeof(Animator), typeof(QuestCompletePanel));
        stamp.GetComponent<Animator>().runtimeAnimatorController = Animators.PlayOnce(2f, 1f);
        Wire(ps, "questCompletePanelPrefab", stamp);
        Wire(ps, "galleryPanelPrefab", Window("GalleryPanel", typeof(GalleryPanel)));
        Wire(ps, "skillUpgradedPanelPrefab", Window("SkillUpgradedPanel", typeof(SkillUpgradedPanel)));
        Wire(ps, "skillAnimPanelPrefab", OpeningWindow("SkillAnimPanel", typeof(SkillAnimPanel)));
        // The pause menu is the full SystemMenu, with its main, settings and quit pages.
        Wire(ps, "systemPanelPrefab", SystemMenu("SystemPanel", false));
        return go;
    }

    // A panel: its own canvas and canvas group, the panel's script, and the parts its fields name.
    public static GameObject Window(string name, params Type[] components)
    {
        var go = Prefab(name, With(Panel, components));
        // GetComponents also returns subclasses of UIPanel, so each panel script among the given
        // types gets the single CanvasGroup; Fill runs afterwards and leaves cg alone because it
        // is already set.
        foreach (var p in go.GetComponents<UIPanel>()) Wire(p, "cg", go.GetComponent<CanvasGroup>());
        Fill(go);
        return go;
    }

    // A dialog speaker's portrait.
    public static GameObject Portrait(string id) => Prefab(id, typeof(RectTransform), typeof(Image));

    public static GameObject Part(string name, params Type[] components)
    {
        // Unlike Window, this adds no Canvas or CanvasGroup, only the given components and the
        // children Fill makes for them.
        var go = Prefab(name, components);
        Fill(go);
        return go;
    }

    public static GameObject[] CombatTexts()
    {
        // The array is indexed by (int)TextType: entry i is built for the enum value i, and no
        // entry is built for a value at or above COUNT.
        var list = new GameObject[(int)CombatTextSystem.TextType.COUNT];
        for (int i = 0; i < list.Length; i++)
            list[i] = CombatText((CombatTextSystem.TextType)i);
        return list;
    }

    // A StaticEnemyData asset with its enemy prefab.
    public static StaticEnemyData Enemy(string id, string prefabName, int health, int attack, int magic, int drop, string skill)
    {
        var data = ScriptableObject.CreateInstance<StaticEnemyData>();
        // The asset's name and its id are both set to id, while enemyName takes the prefab's name.
        data.name = data.enemyId = id;
        data.enemyName = prefabName;
        data.baseHealth = health;
        data.baseAttack = attack;
        data.baseMagic = magic;
        // The experience drop and the gold drop both take the same value.
        data.baseExpDrop = data.baseGoldDrop = drop;
        // A null skill gives an empty skill array; otherwise the enemy has that one skill at level
        // 1.
        data.skills = skill == null ? new StaticEnemyData.Skill[0] : new[] { new StaticEnemyData.Skill { id = skill, level = 1, interval = 6, delay = 1 } };

        var go = Prefab(prefabName, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(Enemy));
        go.layer = LayerMask.NameToLayer("Default");
        var enemy = go.GetComponent<Enemy>();
        enemy.rb = go.GetComponent<Rigidbody2D>();
        // The body collider is the smallest circle; the hit box is 0.15, the attack range 0.35,
        // the attack area 0.4 and the sensor 1.5.
        go.GetComponent<CircleCollider2D>().radius = 0.1f;
        enemy.enemyContainer = Child(go, "Container");
        var body = Child(enemy.enemyContainer, "Body", typeof(SpriteRenderer), typeof(Animator));
        body.GetComponent<Animator>().runtimeAnimatorController = Animators.Enemy();
        Wire(enemy, "animator", body.GetComponent<Animator>());
        Wire(enemy, "bodySprites", new[] { body.GetComponent<SpriteRenderer>() });
        Wire(enemy, "attackRangeObj", Area(go, "AttackRange", "Default", 0.35f).gameObject);
        Wire(enemy, "hitBoxObj", Area(go, "HitBox", "EnemyHitBox", 0.15f).gameObject);
        enemy.attack = AttackArea(go, 0.4f, Attack.Mask.Player);
        Wire(enemy, "sensorObj", Area(go, "Sensor", "Default", 1.5f).gameObject);
        // Clicks use a 3D BoxCollider on the Clickable layer, unlike the 2D trigger circles.
        Child(go, "ClickBox", typeof(BoxCollider)).layer = LayerMask.NameToLayer("Clickable");
        Wire(enemy, "targetingCircle", Child(go, "TargetingCircle", typeof(SpriteRenderer)));
        Wire(enemy, "questMarkerObj", Child(go, "QuestMarker", typeof(SpriteRenderer)));
        // Fill runs last, so it only makes children for the enemy's references that are still
        // unset.
        Fill(go);
        data.enemyPrefab = go;
        return data;
    }

    // AudioManager's clip list: one blank clip per id.
    public static List<AudioManager.AudioClipInfo> Clips()
    {
        // The looping clips come first in the list and the effects after them.
        var loops = new[] { "empty", "overworld", "overworld_02", "cave", "ruins", "kitcat", "arcanetemple", "music_victory_theme", "drakoth", "bgm_temple", "amb_overworld", "amb_kitcat", "sfx_forest_ambience" };
        var effects = new[] { "chime_quest_complete", "chime_game_over", "chime_item_get", "chime_open_chest", "sfx_teleport_subscene", "sfx_transit_scene",
            "sfx_speech", "sfx_panel_message", "sfx_equip_skill", "sfx_unequip_skill", "sfx_equip", "sfx_button_press", "sfx_button_press_pos",
            "sfx_button_select", "sfx_button_popup", "sfx_world_button", "sfx_inspect_chest", "sfx_wood_shake", "sfx_window_inventory", "sfx_minimap",
            "sfx_open_skill_ui", "sfx_combat_gethit", "sfx_player_gethit", "sfx_enemy_target", "sfx_enemy_death", "sfx_dragon_death", "sfx_level_up",
            "sfx_catnap", "sfx_collect_gold", "sfx_collect_exp", "sfx_footstep", "sfx_water_splash", "sfx_roll", "sfx_slash", "sfx_rustle", "sfx_collided",
            "sfx_spell_button_2", "sfx_move_cursor", "sfx_icloud_button_error", "sfx_icloud_button_success", "sfx_guitarweapon_hit", "sfx_flamepurr" };
        var list = new List<AudioManager.AudioClipInfo>();
        foreach (var id in loops) list.Add(new AudioManager.AudioClipInfo { id = id, clips = new[] { new AudioClip { name = id } }, volume = 1, loop = true });
        // Each effect's clip is given a length of 1; the looping clips keep the default length and
        // have loop set.
        foreach (var id in effects) list.Add(new AudioManager.AudioClipInfo { id = id, clips = new[] { new AudioClip { name = id, length = 1 } }, volume = 1 });
        return list;
    }

    // VFXSystem's prefab lists: each effect an animated sprite; the trails in VFXSystem.VFXTrail order.
    public static void Vfx(VFXSystem vfx)
    {
        foreach (var name in new[] { "Basic Attack", "Dying" }) vfx.vfxPrefabs.Add(OneShot(name));
        // ConvertAll keeps the array's order, so Dust is index 0 and WaterSplash is index 1.
        Wire(vfx, "trailInfos", Array.ConvertAll(new[] { "Dust", "WaterSplash" }, name => new VFXSystem.VFXInfo { id = name, prefab = OneShot(name) }));
        SkillVfx(vfx);
        CombatVfx(vfx);
    }

    // A hit's, a death's or a footstep's effect: plays its "vfx" once when "play" triggers it.
    static GameObject OneShot(string name)
    {
        var go = Prefab(name);
        // The root object has no components; the sprite and its animator are on the Sprite child.
        Child(go, "Sprite", typeof(SpriteRenderer), typeof(Animator)).GetComponent<Animator>().runtimeAnimatorController = Animators.Vfx(0.3f, null);
        return go;
    }
}
