// The Mew game: the modifier list item of the title's MewGamePanel and the MewGameEnd scene.
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Unity;

public static partial class Scenes
{
    // MewGamePanel's list: the item prefab and the scroll view that keeps the selected item in sight.
    static void MewPanel(MewGamePanel panel)
    {
        Wire(panel, "modifierListItemPrefab", ModifierItem());
        var scroll = panel.GetComponentInChildren<ScrollRect>(true);
        // The viewport needs a RectTransform, so it is created with one explicitly.
        scroll.viewport = (RectTransform)Child(scroll.gameObject, "Viewport", typeof(RectTransform)).transform;
        // Find looks only at the panel's direct children by that name. If none exists, the content
        // is set to null.
        scroll.content = (RectTransform)panel.transform.Find("contentTransform");
    }

    // One modifier row: the texts lie on the panel, so a click on the modifier's name reaches the panel.
    static GameObject ModifierItem()
    {
        var go = Prefab("ModifierItem", typeof(RectTransform), typeof(ModifierScrollListItem));
        // The icon, checkmark and texts are all children of panel, which keeps them inside the
        // clickable image.
        var panel = Child(go, "panel", typeof(Image));
        var item = go.GetComponent<ModifierScrollListItem>();
        Wire(item, "panel", panel.GetComponent<Image>());
        Wire(item, "icon", Child(panel, "icon", typeof(Image)).GetComponent<Image>());
        Wire(item, "checkmark", Child(panel, "checkmark", typeof(Image)));
        Wire(item, "modifierName", Child(panel, "modifierName", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        Wire(item, "modifierDescription", Child(panel, "modifierDescription", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
        return go;
    }

    // The end of a Mew run: the reward chest that the count of rewarded modifiers chooses, then the exit to the title.
    static void MewGameEnd()
    {
        var root = SceneRoot("MewGameEnd", Vector3.zero, out var settings, typeof(MewGameEnd));
        var chests = Container(settings, "chestTriggerContainer");
        var end = root.GetComponent<MewGameEnd>();
        // The three Gold chests sit in a row at y 1.5 (x -1, 0, 1). Each one draws from its own
        // pool.
        Wire(end, "armorChest", WorldChest(chests, "mew_armor_chest", ChestType.Gold, "mew_armor", new Vector3(-1f, 1.5f, 0f)));
        Wire(end, "weaponChest", WorldChest(chests, "mew_weapon_chest", ChestType.Gold, "mew_weapon", new Vector3(0f, 1.5f, 0f)));
        Wire(end, "helmChest", WorldChest(chests, "mew_helm_chest", ChestType.Gold, "mew_helm", new Vector3(1f, 1.5f, 0f)));
        // The exit sits below the scene origin at y -1.5, away from the chests.
        var exit = Trigger<MewGameEndExitTrigger>(settings, "mew_end_exit", new Vector3(0f, -1.5f, 0f));
        Wire(end, "exitTrigger", exit);
        Wire(end, "exitSprite", Child(exit.gameObject, "Sprite", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>());
        Fill(root);
    }
}
