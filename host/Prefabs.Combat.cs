// The combat prefabs: enemy attacks, tells, orbs, combat texts, HP bars, the level-up popup and effect.
using System;
using TMPro;
using UnityEngine;
using static Unity;

public static partial class Prefabs
{
    // An attack: what CombatManager_v2 overlaps with the hit boxes of the mask's side when the attack hits.
    public static Attack AttackArea(GameObject parent, float radius, Attack.Mask mask)
    {
        var area = Area(parent, "Attack", "Default", radius);
        var attack = area.gameObject.AddComponent<Attack>();
        attack.collider = area;
        attack.mask = mask;
        return attack;
    }

    // VFXSystem's enemy tell and its orbs (exp, gold, invisible gold), each with its collect state.
    static void CombatVfx(VFXSystem vfx)
    {
        var tell = Prefab("tell_circle", typeof(EnemyTell));
        Wire(tell.GetComponent<EnemyTell>(), "rangeCircle", Child(tell, "rangeCircle", typeof(SpriteRenderer)));
        Wire(tell.GetComponent<EnemyTell>(), "durationCircle", Child(tell, "durationCircle", typeof(SpriteRenderer)));
        vfx.enemyTellInfos.Add(new VFXSystem.VFXInfo { id = "tell_circle", prefab = tell });

        var orb = new AnimatorController();
        orb.AddState("Idle", 1f, true);
        orb.AddState("Collect", 0.3f, false, "Idle", ScriptableObject.CreateInstance<CollectibleCollectStateBehaviour>());
        foreach (var type in new[] { Collectible.Type.EXP, Collectible.Type.GOLD, Collectible.Type.INVISIBLE_GOLD })
        {
            var go = Prefab(vfx.TypeToString(type), typeof(CircleCollider2D), typeof(Collectible));
            go.layer = LayerMask.NameToLayer("Collectible");
            go.GetComponent<CircleCollider2D>().isTrigger = true;
            go.GetComponent<CircleCollider2D>().radius = 0.1f;
            var collectible = go.GetComponent<Collectible>();
            collectible.type = type;
            var sprite = Child(go, "Sprite", typeof(SpriteRenderer), typeof(Animator));
            sprite.GetComponent<Animator>().runtimeAnimatorController = orb;
            Wire(collectible, "m_Animator", sprite.GetComponent<Animator>());
            vfx.collectiblePrefabs.Add(go);
        }
    }

    // A combat text: a world text; the exp text also has its "XP" label.
    static GameObject CombatText(CombatTextSystem.TextType type)
    {
        var go = Prefab(type.ToString(), typeof(TextMeshPro));
        if (type != CombatTextSystem.TextType.EXP) return go;
        go.AddComponent<ExpText>();
        Wire(go.GetComponent<ExpText>(), "text", go.GetComponent<TextMeshPro>());
        var xp = Child(go, "xp", typeof(TextMeshPro)).GetComponent<TextMeshPro>();
        xp.text = "XP";
        Wire(go.GetComponent<ExpText>(), "xp", xp);
        return go;
    }

    // The Game object's combat parts: the combat texts' settings, the level-up popup and effect.
    public static void CombatParts(GameObject game)
    {
        var texts = game.GetComponentInChildren<CombatTextSystem>(true).settings;
        texts.scrollHeight = 0.5f;
        texts.fontSizes = new float[(int)CombatTextSystem.TextType.COUNT];
        Array.Fill(texts.fontSizes, 4f);

        var popup = Child(game, "UI_PlayerLevelUp", typeof(Animator), typeof(UI_PlayerLevelUp));
        var shown = Child(popup, "Popup");
        shown.SetActive(false);
        Child(shown, "Label", typeof(TextMeshPro)).GetComponent<TextMeshPro>().text = "Level up!";
        popup.GetComponent<UI_PlayerLevelUp>().levelText = Child(shown, "Level", typeof(TextMeshPro)).GetComponent<TextMeshPro>();
        popup.GetComponent<Animator>().runtimeAnimatorController = Animators.LevelUpPopup();

        var vfx = Child(game, "LevelUpVFX", typeof(Animator), typeof(PlayOnceAnimation), typeof(LevelUpVFX));
        Wire(vfx.GetComponent<LevelUpVFX>(), "levelUpVfx", Child(vfx, "levelUpVfx", typeof(SpriteRenderer)));
        vfx.GetComponent<Animator>().runtimeAnimatorController = Animators.PlayOnce(1f, 1f);
    }

    // The HUD's combat parts: the enemies' HP bars, the player's HP and mana bars under the player.
    static void CombatHud(GameObject hud)
    {
        var bars = Child(hud, "CombatHUD", typeof(CanvasGroup), typeof(CombatHUD));
        Wire(bars.GetComponent<CombatHUD>(), "hpBarPrefab", Part("EnemyHpBar", typeof(RectTransform), typeof(Canvas), typeof(EnemyHpBar)));
        var stats = hud.transform.Find("m_CombatGroupTransform/CombatStats").gameObject;
        Child(stats, "PlayerHpBar", typeof(PlayerHpBar));
        Child(stats, "PlayerManaBar", typeof(PlayerManaBar));
    }
}

public static partial class Animators
{
    public static AnimatorController LevelUpPopup()
    {
        var c = new AnimatorController();
        c.AddState("Hidden", 1f, true, null, Show(false));
        c.AddState("Shown", 1f, true, null, Show(true));
        c.AddTransition("Any", "Shown", "show").AddTransition("Any", "Hidden", "hide");
        return c;
    }

    // An animation the Play trigger runs once; at "end" (s) its event OnAnimationEnd is sent.
    public static AnimatorController PlayOnce(float length, float end)
    {
        var c = new AnimatorController();
        c.AddState("Empty", 1f, true);
        c.AddState("Play", length, false, "Empty").AddEvent(end, "OnAnimationEnd");
        c.AddTransition("Empty", "Play", "Play");
        return c;
    }

    static ClipActive Show(bool active) => Clip<ClipActive>(c => { c.path = "Popup"; c.active = active; });

    static T Clip<T>(Action<T> set) where T : StateMachineBehaviour
    {
        var b = ScriptableObject.CreateInstance<T>();
        set(b);
        return b;
    }
}

// What a clip's curve on an object's active flag does: the state shows or hides that child of the animator.
public class ClipActive : StateMachineBehaviour
{
    public string path;
    public bool active;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) =>
        animator.transform.Find(path).gameObject.SetActive(active);
}

// The dash clip: the player's hit box is off while the player rolls.
public class DashHitBoxOff : StateMachineBehaviour
{
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) =>
        animator.GetComponentInParent<Player>().hitBox.gameObject.SetActive(false);

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) =>
        animator.GetComponentInParent<Player>().hitBox.gameObject.SetActive(true);
}
