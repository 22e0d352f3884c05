// `look`: what the screen shows (the scenes, the texts on shown canvases) and the player's state from GameData.
using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Look
{
    public static void Print()
    {
        var names = new List<string>();
        for (int i = 0; i < SceneManager.sceneCount; i++) names.Add(SceneManager.GetSceneAt(i).name);
        if (Cursor.visible) Console.WriteLine("cursor: shown");
        // The sounds are listed only when a Game exists, since they come from its AudioManager.
        if (Game.instance != null) Sounds();
        Console.WriteLine("scenes: " + string.Join(", ", names) + " (active: " + SceneManager.GetActiveScene().name + ")");
        // Newlines are replaced with " / " so that each text stays on a single output line.
        foreach (var text in Texts()) Console.WriteLine("text: " + text.Replace("\n", " / "));
        var models = new List<string>();
        foreach (var go in Objects())
            if (go.activeInHierarchy && go.GetComponent<SkinnedMeshRenderer>() is SkinnedMeshRenderer r && r.enabled) models.Add(go.name);
        if (models.Count > 0) Console.WriteLine("models: " + string.Join(", ", models));
        foreach (var r in Steamworks.SteamFriends.StoreOverlayRequests) Console.WriteLine("steam: store overlay " + r.appId.m_AppId + " " + r.flag);
        // Everything after this point reads GameData, so the method stops here when no Game
        // exists.
        if (Game.instance == null) return;
        var p = Game.instance.gameData.player;
        var pos = p.worldmap.position.Value;
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "player: position ({0:0.##}, {1:0.##}) level {2} hp {3}/{4} mana {5}/{6} gold {7} xp {8}",
            pos.x, pos.y, p.progression.level.Value, p.combat.currentHealth.Value, p.combat.hp.Value, p.combat.currentMana.Value,
            p.combat.maxMana.Value, p.currency.gold.Value, p.progression.xp.Value));
        // The sections print in a fixed order: devices, combat, skills, gear, then the quest.
        Devices();
        Combat();
        Skills();
        Gear();
        var quest = p.quest.currentMainQuest;
        if (quest == null) return;
        // An index outside the sequence yields null instead of throwing. For example, an index
        // equal to sequence.Length gives a null block.
        var block = quest.index >= 0 && quest.index < quest.sequence.Length ? quest.sequence[quest.index] : null;
        // The objective shows the first non-null of triggerId, spawnerId, caveId and eventId. Any
        // block that is not an objective prints its type name, and a null block prints nothing.
        var objective = block is ObjectiveBlock o ? o.type + " " + (o.triggerId ?? o.spawnerId ?? o.caveId ?? o.eventId) : block?.GetType().Name;
        Console.WriteLine("quest: " + quest.id + " \"" + quest.title + "\" step " + quest.index + " " + objective + (quest.isComplete ? " (complete)" : ""));
    }

    // What the AudioManager plays: each playing source's clip and volume.
    static void Sounds()
    {
        var playing = new List<string>();
        foreach (var s in Game.instance.audioManager.GetComponents<AudioSource>())
            if (s.isPlaying) playing.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##}", s.clip.name, s.volume));
        if (playing.Count > 0) Console.WriteLine("sounds: " + string.Join(", ", playing));
    }

    // The texts on active objects under canvases, except where a canvas group hides them.
    static IEnumerable<string> Texts()
    {
        foreach (var go in Objects())
        {
            // Objects that are inactive, outside any canvas, or under a fully transparent canvas
            // group are skipped.
            if (!go.activeInHierarchy || go.GetComponentInParent<Canvas>() == null || Hidden(go.transform)) continue;
            var tmp = go.GetComponent<TMP_Text>();
            if (tmp != null && tmp.enabled && !string.IsNullOrEmpty(tmp.text)) yield return tmp.text;
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) yield return text.text;
        }
    }

    /// <summary>
    /// Walks from the object up to the root; any CanvasGroup along the way with alpha at or below 0
    /// hides it.
    /// </summary>
    static bool Hidden(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) return true;
        }
        return false;
    }

    // Every object of the loaded scenes and the DontDestroyOnLoad objects, depth first.
    static IEnumerable<GameObject> Objects()
    {
        var roots = new List<GameObject>();
        for (int i = 0; i < SceneManager.sceneCount; i++) roots.AddRange(SceneManager.GetSceneAt(i).GetRootGameObjects());
        // The Game object's scene roots are added as well. If that scene is already among the
        // loaded scenes, the seen set below keeps its objects from being yielded twice.
        if (Game.instance != null) roots.AddRange(Game.instance.gameObject.scene.GetRootGameObjects());
        var stack = new Stack<Transform>();
        // Roots are pushed in reverse so that the first root pops first, and children are pushed
        // the same way. The result is pre-order, in hierarchy order.
        for (int i = roots.Count - 1; i >= 0; i--) stack.Push(roots[i].transform);
        var seen = new HashSet<GameObject>();
        while (stack.Count > 0)
        {
            var t = stack.Pop();
            if (!seen.Add(t.gameObject)) continue;
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    // What a player's click finds: the shown object showing that text, or else the shown object of that name.
    public static GameObject Find(string name)
    {
        GameObject byName = null;
        foreach (var go in Objects())
        {
            if (!go.activeInHierarchy || Hidden(go.transform)) continue;
            var tmp = go.GetComponent<TMP_Text>();
            // A text match returns at once, so it wins over an object whose name matched earlier
            // in the walk.
            if (tmp != null && tmp.enabled && tmp.text == name) return go;
            // Only the first shown object with a matching name is kept as the fallback.
            if (byName == null && go.name == name) byName = go;
        }
        return byName;
    }
}
