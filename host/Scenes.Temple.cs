// The Arcane Temple: the subscene where the mage teaches the skill of the temple entered, at its altar.
using UnityEngine;
using static Unity;

public static partial class Scenes
{
    static void ArcaneTemple()
    {
        // The root carries ArcaneTemple, which gets the mage and the altar container wired below.
        var root = SceneRoot("ArcaneTemple", SubsceneStart, out var settings, typeof(ArcaneTemple));
        Trigger<ArcaneTempleTrigger>(settings, "temple_exit_trigger", new Vector3(0f, -3f, 0f));
        // ArcaneTemple receives this container only after the loop has put all five altar triggers
        // in it.
        var altars = Child(settings, "triggerContainer");
        // An altar per skill taught, in a row above the player's start.
        foreach (var (skill, x) in new[] { ("astropaw", -4f), ("lightnyan", -2f), ("healing_paw", 0f), ("purrserk", 2f), ("cattrap", 4f) })
        {
            // Altars stand 2 apart from x -4 to 4 at y 1, each named after its skill, e.g.
            // altar_astropaw at (-4, 1, 0).
            var trigger = Trigger<ArcaneAltarTrigger>(altars, "altar_" + skill, new Vector3(x, 1f, 0f));
            trigger.skillId = skill;
            trigger.altar = Child(trigger.gameObject, "ArcaneAltar", typeof(ArcaneAltar)).GetComponent<ArcaneAltar>();
            trigger.altar.altar = Child(trigger.altar.gameObject, "Altar", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            trigger.altar.orb = Child(trigger.altar.gameObject, "Orb", typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            // The mage's point sits at (0.5, 0.5) from its altar.
            trigger.altar.mageTransform = Child(trigger.altar.gameObject, "MagePoint").transform;
            trigger.altar.mageTransform.localPosition = new Vector3(0.5f, 0.5f, 0f);
        }

        var mage = Npc(root, "Mage");
        // The search includes inactive children, so the NPC's animator is found even if hidden.
        mage.GetComponentInChildren<Animator>(true).runtimeAnimatorController = Animators.Spirit();
        var temple = root.GetComponent<ArcaneTemple>();
        Wire(temple, "mage", mage);
        Wire(temple, "triggerContainer", altars);
        // Fill runs after all wiring.
        Fill(root);
    }
}
