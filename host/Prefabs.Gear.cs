// The inventory's gear tab, the chest panel, the item reward card and the "Complete" banner.
using System.Collections.Generic;
using CatQuest.Data.Static;
using UnityEngine;
using UnityEngine.UI;
using static Unity;

public static partial class Prefabs
{
    // The equipment tab: a page of 12 gear widgets (their buttons Gear0..11), the item's 4 stat lines, the paper doll's 12 parts.
    public static void GearTab(GameObject inventory)
    {
        // Passing true finds the tab view even while the inventory or the tab is inactive, which
        // it may be when this runs.
        var view = inventory.GetComponentInChildren<EquipmentTabView>(true).gameObject;
        for (int i = 0; i < 12; i++)
        {
            var widget = Child(view, "GearSlot" + i, typeof(InventoryEquipWidget));
            var button = Child(widget, "Gear" + i, typeof(Image), typeof(Button));
            // The field names given to Wire are plain strings, so renaming a field on
            // InventoryEquipWidget is not caught by the compiler.
            Wire(widget.GetComponent<InventoryEquipWidget>(), "m_BaseButton", button.GetComponent<Button>());
            Wire(widget.GetComponent<InventoryEquipWidget>(), "m_BaseImage", button.GetComponent<Image>());
        }
        var desc = Child(view, "descGroup");
        Wire(view.GetComponent<EquipmentTabView>(), "descGroup", desc);
        // The four lines are created in the same order as the item card's stat lines: defence,
        // health, attack, magic.
        foreach (var name in new[] { "Defence", "Health", "Attack", "Magic" }) Child(desc, name, typeof(IconText));
        var doll = inventory.GetComponentInChildren<PlayerEquip>(true);
        Wire(doll, "m_Parts", Parts(doll.gameObject));
    }

    // The renderers the gear dresses: one per part (EquipData.PartRenderType), named after it.
    public static SpriteRenderer[] Parts(GameObject parent)
    {
        // Index i holds the renderer for PartRenderType value i, named by its ToString. This
        // relies on the enum's values running 0 to Max - 1 with no gaps.
        var parts = new SpriteRenderer[(int)EquipData.PartRenderType.Max];
        for (int i = 0; i < parts.Length; i++) parts[i] = Child(parent, ((EquipData.PartRenderType)i).ToString(), typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
        return parts;
    }

    // A panel that appears, then opens (the animation events OnAppeared and OnOpened): the chest, the learnt skill's orb.
    static GameObject OpeningWindow(string name, System.Type script)
    {
        var go = Prefab(name, With(Panel, typeof(Animator), script));
        Wire(go.GetComponent(script), "animator", go.GetComponent<Animator>());
        Fill(go);
        // Empty and Closed loop and wait for a trigger. Appear and Open each play once for 0.5 s
        // and then move on by themselves.
        var c = new AnimatorController();
        c.AddState("Empty", 1f, true);
        // Each event sits at 0.5 s, the full length of its state, so OnAppeared and OnOpened fire
        // only once the motion has finished.
        c.AddState("Appear", 0.5f, false, "Closed").AddEvent(0.5f, "OnAppeared");
        c.AddState("Closed", 1f, true);
        c.AddState("Open", 0.5f, false, "Empty").AddEvent(0.5f, "OnOpened");
        c.AddTransition("Empty", "Appear", "Appear").AddTransition("Closed", "Open", "Open");
        go.GetComponent<Animator>().runtimeAnimatorController = c;
        return go;
    }

    // The item card: name, level and the four stat lines (defence, health, attack, magic).
    public static GameObject ItemRewardPanel()
    {
        var go = Window("ItemRewardPanel", typeof(ItemRewardPanel));
        var stats = new List<IconText>();
        foreach (var name in new[] { "Defence", "Health", "Attack", "Magic" }) stats.Add(Child(go, name, typeof(IconText)).GetComponent<IconText>());
        Wire(go.GetComponent<ItemRewardPanel>(), "iconTexts", stats);
        Fill(go);
        return go;
    }

    // The banner over the world ("Complete", "Game Saved"): its animator shows it, then hides it.
    public static void CompleteBanner(GameObject canvas)
    {
        var go = Child(canvas, "CompleteBanner", typeof(CanvasGroup), typeof(Animator), typeof(CompleteBanner));
        // The banner starts invisible before the animator enters Hidden, so no shown frame slips
        // through.
        go.GetComponent<CanvasGroup>().alpha = 0f;
        var c = new AnimatorController();
        c.AddState("Hidden", 1f, true, null, Fade(0f));
        c.AddState("Shown", 1f, true, null, Fade(1f));
        c.AddTransition("Hidden", "Shown", "show").AddTransition("Shown", "Hidden", "hide");
        go.GetComponent<Animator>().runtimeAnimatorController = c;
        Fill(go);
    }

    static StateMachineBehaviour Fade(float alpha)
    {
        // A StateMachineBehaviour is a ScriptableObject, so it has to be made with CreateInstance
        // rather than new.
        var fade = ScriptableObject.CreateInstance<FadeState>();
        fade.alpha = alpha;
        return fade;
    }
}

// An animation clip that sets the object's canvas group alpha.
public class FadeState : StateMachineBehaviour
{
    public float alpha;

    /// <summary>
    /// The alpha jumps on entry with no tween. The animator's object must carry a CanvasGroup, or
    /// this throws.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) => animator.GetComponent<CanvasGroup>().alpha = alpha;
}
