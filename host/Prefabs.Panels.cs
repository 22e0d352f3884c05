// The panel prefabs' layout and animation that the generic filler cannot know (issue 11).
using System.Reflection;
using UnityEngine;
using static Unity;

public static partial class Prefabs
{
    static void Panels(PanelSystem ps)
    {
        var panel = ((GameObject)Field(ps, "townPanelPrefab")).GetComponent<TownPanel>();
        var background = (GameObject)Field(panel, "backgroundLayout");
        foreach (var part in new[] { "backgroundText", "backgroundTextParagraph", "backgroundButton" })
            ((Component)Field(panel, part)).transform.SetParent(background.transform, false);
        panel.scrollRect.transform.SetParent(((GameObject)Field(panel, "questList")).transform, false);
        panel.scrollRect.viewport = (RectTransform)Child(panel.scrollRect.gameObject, "Viewport").transform;
        panel.scrollRect.content = panel.contentTransform;
        panel.contentTransform.SetParent(panel.scrollRect.viewport, false);

        // A quest's title and level sit on its clickable paper.
        var item = ((GameObject)Field(panel, "questListItemPrefab")).GetComponent<QuestListItem2>();
        var paper = ((Component)Field(item, "panel")).transform;
        foreach (var part in new[] { "title", "questLevel", "questLevelLocked", "questLevelLabel" })
            ((Component)Field(item, part)).transform.SetParent(paper, false);

        // The quest-complete stamp: the Play trigger runs it once, and it ends with the animation event.
        var stamp = new AnimatorController();
        stamp.AddState("Empty", 1f, true);
        stamp.AddState("Play", 2f, false, "Empty").AddEvent(1f, "OnAnimationEnd");
        stamp.AddTransition("Empty", "Play", "Play");
        ((GameObject)Field(ps, "questCompletePanelPrefab")).GetComponent<Animator>().runtimeAnimatorController = stamp;
    }

    static object Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
}
