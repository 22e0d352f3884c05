// The story's scenes: the cutscenes of leaving Founders Isle, the shrine a quest teleports to, the quest's statue.
using UnityEngine;
using UnityEngine.SceneManagement;
using static Unity;

public static partial class Scenes
{
    static void StoryScenes()
    {
        // Both cutscenes run 6 s before OnCutsceneEnd is called.
        SceneManager.RegisterSceneBuilder("Cutscene_LeaveFoundersIsle", s => Cutscene<Cutscene_LeaveFoundersIsle>("Leaving Founders Isle", 6f, c => c.OnCutsceneEnd()));
        SceneManager.RegisterSceneBuilder("Cutscene_EnterFelingard", s => Cutscene<Cutscene_EnterFelingard>("Felingard", 6f, c => c.OnCutsceneEnd()));
        SceneManager.RegisterSceneBuilder("Subscene_Shrine", s => Shrine());
    }

    static void Shrine()
    {
        // The shrine starts the player at the origin, not at SubsceneStart, and holds nothing
        // beyond root and settings.
        Fill(SceneRoot("Subscene_Shrine", Vector3.zero, out _));
    }

    // The statue MainQuest_012 shows, hidden until then.
    static void StoryObjects(GameObject settings)
    {
        var statue = Child(Container(settings, "questObjectContainer"), "mq012_statue", typeof(SpriteRenderer), typeof(QuestObject));
        // The statue is placed at (-3, 3), one unit above mq012_goto_trigger at (-3, 2).
        statue.transform.position = new Vector3(-3f, 3f, 0f);
        statue.GetComponent<QuestObject>().id = "mq012_statue";
    }
}
