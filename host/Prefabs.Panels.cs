// The town panel's layout that the generic filler cannot know.
using System.Reflection;
using UnityEngine;
using static Unity;

public static partial class Prefabs
{
    static void TownLayout(TownPanel panel)
    {
        var background = (GameObject)Field(panel, "backgroundLayout");
        foreach (var part in new[] { "backgroundText", "backgroundTextParagraph", "backgroundButton" })
            ((Component)Field(panel, part)).transform.SetParent(background.transform, false);
        // The scroll rect moves under questList first. Its Viewport is then looked up beneath it,
        // and the content is placed inside that viewport.
        panel.scrollRect.transform.SetParent(((GameObject)Field(panel, "questList")).transform, false);
        panel.scrollRect.viewport = (RectTransform)Child(panel.scrollRect.gameObject, "Viewport").transform;
        panel.scrollRect.content = panel.contentTransform;
        // Passing false keeps each moved object's local position and scale instead of its world
        // placement.
        panel.contentTransform.SetParent(panel.scrollRect.viewport, false);

        // A quest's title and level sit on its clickable paper.
        var item = ((GameObject)Field(panel, "questListItemPrefab")).GetComponent<QuestListItem2>();
        var paper = ((Component)Field(item, "panel")).transform;
        foreach (var part in new[] { "title", "questLevel", "questLevelLocked", "questLevelLabel" })
            ((Component)Field(item, part)).transform.SetParent(paper, false);
        // Its reward label and the gold and exp groups with their texts sit in the reward group a completed quest hides.
        var reward = ((GameObject)Field(item, "rewardGroup")).transform;
        ((Component)Field(item, "rewardLevelLabel")).transform.SetParent(reward, false);
        // Each group is parented into the reward group before its text is parented into the group.
        foreach (var (group, text) in new[] { ("goldGroup", "gold"), ("expGroup", "exp") })
        {
            ((GameObject)Field(item, group)).transform.SetParent(reward, false);
            ((Component)Field(item, text)).transform.SetParent(((GameObject)Field(item, group)).transform, false);
        }
    }

    /// <summary>
    /// Only fields of the runtime type, plus its inherited public ones, are found. A misspelled or
    /// base-private name makes GetField return null, and GetValue then throws.
    /// </summary>
    static object Field(object target, string name) =>
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
}
