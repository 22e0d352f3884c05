// The skill VFX: each cast's animation event makes its SkillEffect or TrapSkill publish the hit.
using UnityEngine;
using static Unity;

public static partial class Prefabs
{
    // The hit flash, the casts with a SkillEffect and the traps (cattrap's whole life is its "vfx" state).
    public static void SkillVfx(VFXSystem vfx)
    {
        var hit = Prefab("skill_hit", typeof(Animator));
        // The hit flash lasts 0.4 s and has no event, since nothing reacts to it.
        hit.GetComponent<Animator>().runtimeAnimatorController = Animators.Vfx(0.4f, null);
        Child(hit, "Sprite", typeof(SpriteRenderer));
        vfx.vfxPrefabs.Add(hit);
        foreach (var id in new[] { "flamepurr", "lightnyan", "freezepaw", "healing_paw", "purrserk", "astropaw" })
            vfx.skillCastVfxInfo.Add(new VFXSystem.VFXInfo { id = id + "_cast", prefab = SkillCast(id + "_cast", typeof(SkillEffect), Animators.Vfx(0.6f, "OnSkillCastHit")) });
        foreach (var id in new[] { "cattrap", "cattrap_enemy" })
        {
            // The trap's vfx state lasts 5 s, carries TrapSkillActiveStateBehaviour, and fires
            // OnTrapActivated at min(2.5, 0.3) = 0.3 s.
            var trap = SkillCast(id + "_cast", typeof(TrapSkill), Animators.Vfx(5f, "OnTrapActivated", ScriptableObject.CreateInstance<TrapSkillActiveStateBehaviour>()));
            // This runs after SkillCast has added the Sprite child, so that renderer is among
            // sortParts. Passing true also includes inactive renderers.
            Wire(trap.GetComponent<TrapSkill>(), "sortParts", trap.GetComponentsInChildren<SpriteRenderer>(true));
            vfx.skillCastVfxInfo.Add(new VFXSystem.VFXInfo { id = id + "_cast", prefab = trap });
        }
    }

    // The inventory's skill tab: a page of 12 skill widgets, and the detail view's 4 cast slots.
    public static void SkillTab(GameObject inventory)
    {
        var view = inventory.GetComponentInChildren<SkillTabView>(true).gameObject;
        for (int i = 0; i < 12; i++) Child(view, "SkillWidget" + i, typeof(InventorySkillWidget));
        var detail = inventory.GetComponentInChildren<SkillDetailView>(true);
        var slots = new SkillDetailSlotWidget[4];
        var pc = new RectTransform[4];
        var mobile = new RectTransform[4];
        // The three arrays stay index-aligned: slot i pairs with PC position i and mobile position
        // i.
        for (int i = 0; i < 4; i++)
        {
            slots[i] = Child(detail.gameObject, "Slot" + i, typeof(SkillDetailSlotWidget)).GetComponent<SkillDetailSlotWidget>();
            pc[i] = (RectTransform)Child(detail.gameObject, "PcSlot" + i).transform;
            mobile[i] = (RectTransform)Child(detail.gameObject, "MobileSlot" + i).transform;
        }
        Wire(detail, "slots", slots);
        Wire(detail, "pcSlotTransforms", pc);
        Wire(detail, "mobileSlotTransforms", mobile);
    }

    // The cast at the caster: its animator and script on the root, a sprite, and the shape that gathers the targets ahead.
    static GameObject SkillCast(string name, System.Type script, AnimatorController controller)
    {
        var go = Prefab(name, typeof(Animator), script);
        go.GetComponent<Animator>().runtimeAnimatorController = controller;
        Child(go, "Sprite", typeof(SpriteRenderer));
        // The Rigidbody2D lets the trigger collider report overlaps. As a trigger, the shape
        // gathers targets without blocking them.
        var shape = Child(go, "Shape", typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(EffectShapePart)).GetComponent<CircleCollider2D>();
        shape.isTrigger = true;
        shape.radius = 1.25f;
        // With radius 1.25 and offset 0.5 along x, the circle reaches from -0.75 to 1.75, mostly
        // ahead of the caster.
        shape.offset = new Vector2(0.5f, 0f);
        return go;
    }
}

public static partial class Animators
{
    // A pooled VFX: idle in "empty", "play" runs "vfx" once (its event at 0.3 s at most), then back to "empty".
    public static AnimatorController Vfx(float length, string hitEvent, params StateMachineBehaviour[] behaviours)
    {
        var c = new AnimatorController();
        c.AddState("empty", 1f, true);
        // vfx does not loop. When it ends it returns to empty, ready for the next play.
        var vfx = c.AddState("vfx", length, false, "empty", behaviours);
        // The event fires at half the length, but never later than 0.3 s: 0.6 s gives 0.3 s and 5
        // s gives 0.3 s. A null hitEvent adds no event.
        if (hitEvent != null) vfx.AddEvent(Mathf.Min(length / 2f, 0.3f), hitEvent);
        c.AddTransition("empty", "vfx", "play");
        return c;
    }
}
