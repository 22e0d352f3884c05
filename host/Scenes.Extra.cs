// The scenes the game's flow never loads but that `scene <name>` opens: the localisation test, the character
// customiser and the core-loop demo, each with the objects its driver needs.
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Unity;

public static partial class Scenes
{
    static void RegisterExtra()
    {
        SceneManager.RegisterSceneBuilder("LocalizationTest", s => new GameObject("LocalizationTest", typeof(LocalizationTest)));
        SceneManager.RegisterSceneBuilder("CharacterCustomizer", s => CharacterCustomizer());
        SceneManager.RegisterSceneBuilder("CoreLoopDemo", s => CoreLoopDemo());
    }

    static readonly string[] Bones = { "Head", "Hips", "Hand" };

    // A base skeleton, two parts of each kind skinned to bones of the same names, a chooser's < and > buttons per kind.
    static void CharacterCustomizer()
    {
        var go = Canvas("CharacterCustomizer");
        var body = new GameObject("BaseBody", typeof(Animator));
        foreach (var bone in Bones) Child(body, bone);
        var kinds = new[] { ("Head", new[] { "Fur Hat", "Leather Cap" }), ("Body", new[] { "Fur Coat", "Cloth Tunic" }), ("Weapon", new[] { "Claws", "Wooden Sword" }) };
        var choosers = new RectTransform[kinds.Length];
        var parts = new GameObject[kinds.Length][];
        for (int k = 0; k < kinds.Length; k++)
        {
            var (kind, names) = kinds[k];
            parts[k] = System.Array.ConvertAll(names, n =>
            {
                var part = new GameObject(n);
                var bone = Child(part, Bones[k]);
                Child(part, n, typeof(SkinnedMeshRenderer)).GetComponent<SkinnedMeshRenderer>().bones = new[] { bone.transform };
                return part;
            });
            var chooser = Child(go, kind + "Chooser");
            Label(Child(chooser, "LButton", typeof(Image), typeof(Button)), "Label", "< " + kind);
            Label(Child(chooser, "RButton", typeof(Image), typeof(Button)), "Label", kind + " >");
            choosers[k] = (RectTransform)chooser.transform;
        }
        go.SetActive(false);
        var customizer = go.AddComponent<CharacterCustomizer>();
        Wire(customizer, "m_BaseBody", body);
        Wire(customizer, "m_BaseHead", body.transform.Find("Head").gameObject);
        Wire(customizer, "m_PartChoosers", choosers);
        Wire(customizer, "m_HeadParts", parts[0]);
        Wire(customizer, "m_BodyParts", parts[1]);
        Wire(customizer, "m_WeaponParts", parts[2]);
        go.SetActive(true);
    }

    // The demo window as GuiSystem would load it, and the "Cat" under Game that it fights with.
    static void CoreLoopDemo()
    {
        var game = Game.instance;
        if (game.transform.Find("Cat") == null) Child(game.gameObject, "Cat", typeof(CharController));
        var go = Canvas("CoreLoopDemo");
        go.SetActive(false);
        var window = go.AddComponent<CoreLoopDemoWindow>();
        var button = Child(go, "DungeonButton", typeof(Image), typeof(Button));
        Wire(window, "m_DungeonButton", button.GetComponent<Button>());
        Wire(window, "m_DungeonButtonText", Child(button, "Text", typeof(Text)).GetComponent<Text>());
        Wire(window, "m_CharHpTexts", new[] { Child(go, "CatHp", typeof(Text)).GetComponent<Text>(), Child(go, "EnemyHp", typeof(Text)).GetComponent<Text>() });
        Fill(go);
        go.SetActive(true);
        window.Initialize(game);
        // In the demo's state GuiSystem holds the window: its canvas, where the damage texts go, stays on while the demo runs.
        Observable.EveryUpdate().Subscribe(_ => game.guiSystem.gameObject.SetActive(true)).AddTo(window);
    }
}
