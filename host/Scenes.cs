// The scenes the game loads by name: each builder puts into the new scene what Unity's scene file held.
using System;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Unity;

public static partial class Scenes
{
    /// <summary>
    /// Maps scene names to builder lambdas. Each lambda runs only when its scene is loaded, so
    /// registering touches no game object.
    /// </summary>
    public static void Register()
    {
        SceneManager.RegisterSceneBuilder("Cutscene_Gardaro", s =>
        {
            // Of the builders listed here, only this one builds the game when Game.instance is
            // null. It also adds a VersionPatcher object.
            if (Game.instance == null) Boot.BuildGame();
            Cutscene<Cutscene_Gardaro>("Gardaro", 3f, c => c.OnCutsceneEnd());
            new GameObject("VersionPatcher", typeof(VersionPatcher));
        });
        SceneManager.RegisterSceneBuilder("LanguageSelect", s => LanguageSelect());
        SceneManager.RegisterSceneBuilder("Cutscene_Prologue", s => Cutscene<Cutscene_Prologue>("Prologue", 12f, c => c.OnCutsceneEnd()));
        SceneManager.RegisterSceneBuilder("Title", s => Title());
        SceneManager.RegisterSceneBuilder("Cutscene_Intro", s => Cutscene<Cutscene_Intro>("Intro", 12f, c => c.OnCutsceneEnd()));
        SceneManager.RegisterSceneBuilder("MainWorldMap", s => MainWorldMap());
        SceneManager.RegisterSceneBuilder("DemoEnd", s => DemoEnd());
        // Only this cutscene passes a string key, so its caption follows the language. After 2
        // seconds it calls OnTitleAppeared instead of OnCutsceneEnd.
        SceneManager.RegisterSceneBuilder("TimedDemoEnd", s => Cutscene<TimedDemoEnd>("Thanks for playing!", 2f, c => c.OnTitleAppeared(), "TimedDemoEnd"));
        RegisterExtra();
        StoryScenes();
        SceneManager.RegisterSceneBuilder("MewGameEnd", s => MewGameEnd());
        RegisterPlaces();
        SceneManager.RegisterSceneBuilder("ArcaneTemple", s => ArcaneTemple());
    }

    /// <summary>
    /// The canvas has a RectTransform, so Child gives every child of it a RectTransform too.
    /// </summary>
    static GameObject Canvas(string name) => new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(CanvasGroup));

    static TextMeshProUGUI Label(GameObject parent, string name, string text)
    {
        var t = Child(parent, name, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        t.text = text;
        return t;
    }

    // A label bound to a string key (LocalizationManager's bindings): it follows the language.
    static TextMeshProUGUI Label(GameObject parent, string name, string text, string key)
    {
        var t = Label(parent, name, text);
        // The given text is set first, then the label is bound to the key with the primary font.
        LocalizationManager.instance.Bind(t, key, FontType.Primary);
        return t;
    }

    // A cutscene: its driver on a canvas, its caption (bound to its string key if it has one), and the timeline's end
    // signal after the cutscene's length.
    static void Cutscene<T>(string title, float length, Action<T> end, string key = null) where T : MonoBehaviour
    {
        var go = Canvas("Cutscene");
        var driver = go.AddComponent<T>();
        if (key == null) Label(go, "Caption", title);
        else Label(go, "Caption", title, key);
        // Fill creates children named after the driver's still-unset references. The caption is
        // not one of those fields and is created before Fill.
        Fill(go);
        // Into moves buttonHint, which must also have been created by Fill, under
        // bottomCenterGroup as the prefab holds it.
        if (go.transform.Find("bottomCenterGroup") != null) Into(go, "bottomCenterGroup", "buttonHint");
        // AddTo ties the timer to the driver, so if the driver is destroyed before the length
        // elapses, end is never called.
        Observable.Timer(TimeSpan.FromSeconds(length)).Subscribe(_ => end(driver)).AddTo(driver);
    }

    static void LanguageSelect()
    {
        var go = Canvas("LanguageSelect");
        var select = go.AddComponent<LanguageSelect>();
        var options = new List<Button>();
        foreach (var name in new[] { "English", "Français" })
        {
            // Each option gets an Image, a Button and a Label child. English is index 0 and
            // Français index 1 in the wired options list.
            var option = Child(go, name, typeof(Image), typeof(Button));
            Label(option, "Label", name);
            options.Add(option.GetComponent<Button>());
        }
        Wire(select, "options", options);
    }

    static void DemoEnd()
    {
        var go = Canvas("DemoEnd");
        var end = go.AddComponent<DemoEnd>();
        // Both texts are bound to keys and wired before Fill, so Fill leaves these two fields
        // alone.
        Wire(end, "buyNowText", Label(go, "Buy Now", "Buy Now", "DEMOEND_BUY_NOW"));
        Wire(end, "returnToTitleText", Label(go, "Return to Title", "Return to Title", "DEMOEND_RETURN_TO_TITLE"));
        Fill(go);
    }

    // A phone's title scene holds the mobile menu, the others the console one.
    static void Title()
    {
        var go = Canvas("Title");
        var title = go.AddComponent<Title>();
        // Android and iPhone count as phones. Every other platform gets the console menu.
        bool phone = Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
        var menu = Child(go, "Menu", phone ? typeof(Title_Menu_Mobile) : typeof(Title_Menu_Console));
        // Both menu types are read as TitleMenuBase, so the wiring below is shared.
        var titleMenu = menu.GetComponent<TitleMenuBase>();
        var normal = Child(menu, "normalRectTransform");
        var mew = Child(menu, "mewRectTransform");
        Wire(titleMenu, "normalRectTransform", normal.transform);
        Wire(titleMenu, "mewRectTransform", mew.transform);
        // The text order is New Game, Continue, then Settings on console. The mew list keeps the
        // same order.
        var texts = new List<TextMeshProUGUI> { Label(normal, "New Game", "New Game", StringKey.TITLESCENE_01), Label(normal, "Continue", "Continue", "TITLESCENE_02") };
        var mewTexts = new List<TextMeshProUGUI> { Label(mew, "Mew New Game", "Mew Game", StringKey.MEW_TITLE), Label(mew, "Mew Continue", "Continue Mew Game", "TITLESCENE_03") };
        // Settings is a third entry of the console menu only: the mobile menu's Select handles two.
        if (!phone)
        {
            texts.Add(Label(normal, "Settings", "Settings", "SYS_SETTINGS"));
            mewTexts.Add(Label(mew, "Mew Settings", "Settings", "SYS_SETTINGS"));
        }
        Wire(titleMenu, "texts", texts);
        Wire(titleMenu, "mewGameTexts", mewTexts);
        // The divider is a prefab template, not a scene object. Fill also skips fields whose name
        // contains "prefab".
        Wire(titleMenu, "HGroupDividerPrefab", Prefab("Divider", typeof(RectTransform), typeof(Image)));
        // Only the platform's menu field is wired. Fill leaves the other one null because
        // Title_Menu_Console and Title_Menu_Mobile are in its NotParts list.
        Wire(title, phone ? "m_MobileMenu" : "m_ConsoleMenu", titleMenu);

        // Each panel is a named copy of its Prefabs.Window template under the title canvas.
        var newGame = Panel<NewGamePanel>(go, Prefabs.Window("NewGamePanel", typeof(NewGamePanel)));
        var mewGame = Panel<MewGamePanel>(go, Prefabs.Window("MewGamePanel", typeof(MewGamePanel)));
        var confirm = Panel<ConfirmationPanel>(go, Prefabs.Window("ConfirmationPanel", typeof(ConfirmationPanel)));
        var mewConfirm = Panel<MewConfirmationPanel>(go, Prefabs.Window("MewConfirmationPanel", typeof(MewConfirmationPanel)));
        Wire(title, "m_NewGamePanel", newGame);
        Wire(title, "m_MewGamePanel", mewGame);
        Wire(title, "m_ConfirmationPanel", confirm);
        Wire(title, "m_MewConfirmationPanel", mewConfirm);
        Wire(title, "m_SettingsPanel", Panel<SystemPanel>(go, Prefabs.SystemMenu("SettingsPanel", true)));
        // The plain option's name lies on its panel, so a click on the name reaches the option.
        var plain = Child(newGame.gameObject, "New Game Option", typeof(NewGamePanelOption));
        var plainPanel = Child(plain, "panel", typeof(Image));
        Wire(plain.GetComponent<NewGamePanelOption>(), "panel", plainPanel.GetComponent<Image>());
        Wire(plain.GetComponent<NewGamePanelOption>(), "optionName", Label(plainPanel, "optionName", "New Game", "TITLESCENE_04"));
        // "New Game +" comes first in listItems and the plain option second. It has no panel or
        // name wired here, so Fill fills its references.
        Wire(newGame, "listItems", new List<NewGamePanelOption>
        {
            Child(newGame.gameObject, "New Game +", typeof(NewGamePanelOption)).GetComponent<NewGamePanelOption>(),
            plain.GetComponent<NewGamePanelOption>(),
        });
        MewPanel(mewGame);
        // The five icon images Icon0 to Icon4 are wired as an array in that order.
        Wire(mewConfirm, "modifierIcons", Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, i => Child(mewConfirm.gameObject, "Icon" + i, typeof(Image)).GetComponent<Image>()));
        Wire(newGame, "titleScript", title);
        Wire(mewGame, "titleScript", title);
        // Fill runs last, so only the references not wired above get placeholder children.
        Fill(go);
    }

    // A scene's panel: a copy of the panel template, inactive until shown.
    static T Panel<T>(GameObject parent, GameObject template) where T : Component
    {
        // Instantiate with false keeps local coordinates under the parent. The name is reset to
        // drop the "(Clone)" suffix that Unity adds.
        var go = UnityEngine.Object.Instantiate(template, parent.transform, false);
        go.name = template.name;
        return go.GetComponent<T>();
    }

    static void MainWorldMap()
    {
        // The player starts at the origin. The scene root carries the MainWorldMap component.
        var root = SceneRoot("MainWorldMap", Vector3.zero, out var settings, typeof(MainWorldMap));
        settings.GetComponent<SceneInfo>().backgroundColor = new Color(0.4f, 0.7f, 0.4f);
        // Container wires the child into the SceneInfo field of the same name, so the two
        // containers land in questTriggerContainer and spawnerContainer.
        var triggers = Container(settings, "questTriggerContainer");
        var spawners = Container(settings, "spawnerContainer");
        Trigger<ObjectiveTrigger>(triggers, "mq001_goto_trigger", new Vector3(3f, 0f, 0f));
        Trigger<ObjectiveTrigger>(triggers, "mq012_goto_trigger", new Vector3(-3f, 2f, 0f));
        Trigger<CatnapTrigger>(settings, "catnap_trigger", new Vector3(-2f, 0f, 0f));
        WorldMapPlaces(settings);
        StoryObjects(settings);
        // Spawner sets respawnTime to 30, and both quest spawners override it to 0 here.
        Spawner(spawners, "mq001_spawner", "ratty", true, 2, new Vector3(5f, 1f, 0f)).respawnTime = 0;
        Spawner(spawners, "mq012_spawner", "cat_mage", true, 1, new Vector3(-5f, 1f, 0f)).respawnTime = 0;
        CombatField(spawners);
        // Fill runs last over the whole root, after every explicit wire.
        Fill(root);
    }

    // The player's start in a subscene pushed over the world map.
    static readonly Vector3 SubsceneStart = new Vector3(0f, -2f, 0f);

    // A scene's root (tagged Scene) and its SceneInfo (tagged SceneSettings) with the player's start.
    static GameObject SceneRoot(string name, Vector3 start, out GameObject settings, params Type[] components)
    {
        // The root is tagged Scene. Its settings child is tagged SceneSettings below.
        var root = new GameObject(name, components) { tag = "Scene" };
        settings = Child(root, "SceneSettings", typeof(SceneInfo));
        settings.tag = "SceneSettings";
        var info = settings.GetComponent<SceneInfo>();
        // PlayerStart is parented first, so the start is then set in world coordinates.
        info.playerStartingPoint = Child(settings, "PlayerStart").transform;
        info.playerStartingPoint.position = start;
        return root;
    }

    // A SceneInfo container: a child named after the field that holds it.
    static GameObject Container(GameObject settings, string field)
    {
        // The field must exist on SceneInfo, or Wire throws MissingFieldException.
        var go = Child(settings, field);
        Wire(settings.GetComponent<SceneInfo>(), field, go);
        return go;
    }

    static T Trigger<T>(GameObject parent, string id, Vector3 position, float radius = 0.5f) where T : GameTrigger
    {
        // Unlike Spawner, this leaves the collider's isTrigger as it comes.
        var go = Child(parent, id, typeof(CircleCollider2D), typeof(T));
        go.transform.position = position;
        go.GetComponent<CircleCollider2D>().radius = radius;
        var trigger = go.GetComponent<T>();
        trigger.triggerId = id;
        return trigger;
    }

    static EnemySpawner Spawner(GameObject parent, string id, string enemyId, bool questOnly, int max, Vector3 position)
    {
        // The spawner sets defaults of a trigger radius of 1, minLevel 1, levelModifier 1 and
        // respawnTime 30. Callers can override these on the returned spawner.
        var go = Child(parent, id, typeof(CircleCollider2D), typeof(EnemySpawner));
        go.transform.position = position;
        go.GetComponent<CircleCollider2D>().radius = 1f;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        var spawner = go.GetComponent<EnemySpawner>();
        spawner.spawnerId = id;
        spawner.enemyId = enemyId;
        spawner.isQuestOnly = questOnly;
        spawner.maxEnemies = max;
        spawner.minLevel = 1;
        spawner.levelModifier = 1;
        spawner.respawnTime = 30;
        return spawner;
    }
}
