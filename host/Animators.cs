// The animator controllers of the player, the spirit and the enemies (the states, their lengths and transitions).
using UnityEngine;

public static partial class Animators
{
    static T On<T>(CombatAnimation clip, float hitTime = 0.5f) where T : StateMachineBehaviour
    {
        var b = ScriptableObject.CreateInstance<T>();
        if (b is PlayerAnimationStateBehaviour p) { p.clip = clip; p.hitTime = hitTime; }
        if (b is EnemyAnimationStateBehaviour e) { e.clip = clip; e.hitTime = hitTime; }
        return b;
    }

    public static AnimatorController Player()
    {
        var c = new AnimatorController();
        c.AddState("Idle", 1f, true);
        c.AddState("Run", 0.5f, true);
        c.AddState("Attack", 0.4f, false, "Idle", On<PlayerAnimationStateBehaviour>(CombatAnimation.Attack, 0.5f)).AddEvent(0.1f, "Slash");
        c.AddState("Hit", 0.3f, false, "Idle", On<PlayerAnimationStateBehaviour>(CombatAnimation.Hit));
        c.AddState("Die", 1f, false, null, On<PlayerAnimationStateBehaviour>(CombatAnimation.Death));
        c.AddState("Wake", 1.5f, false, "Idle", On<PlayerAnimationStateBehaviour>(CombatAnimation.Wake));
        c.AddState("Dash", 0.3f, false, "Idle", On<PlayerAnimationStateBehaviour>(CombatAnimation.Dash), ScriptableObject.CreateInstance<DashHitBoxOff>()).AddEvent(0f, "Roll");
        c.AddState("TakeOff", 0.5f, false, "Fly", On<PlayerAnimationStateBehaviour>(CombatAnimation.TakeOff)).AddEvent(0f, "Takeoff");
        c.AddState("Fly", 1f, true);
        c.AddState("Land", 0.5f, false, "Idle", On<PlayerAnimationStateBehaviour>(CombatAnimation.Land)).AddEvent(0.4f, "Land");
        c.AddTransition("Any", "Die", "Die").AddTransition("Die", "Wake", "Wake");
        foreach (var from in new[] { "Idle", "Run" })
            c.AddTransition(from, "Hit", "Hit").AddTransition(from, "Dash", null, "IsDashing").AddTransition(from, "Attack", null, "IsAttacking")
             .AddTransition(from, "TakeOff", "Fly");
        c.AddTransition("Attack", "Dash", null, "IsDashing");
        c.AddTransition("Idle", "Run", null, "IsRunning").AddTransition("Run", "Idle", null, "IsRunning", false);
        c.AddTransition("Fly", "Land", "Land");
        return c;
    }

    public static AnimatorController Enemy()
    {
        var c = new AnimatorController();
        c.AddState("Idle", 1f, true);
        c.AddState("Run", 0.5f, true);
        c.AddState("Attack", 0.8f, false, "Idle", On<EnemyAnimationStateBehaviour>(CombatAnimation.Attack, 0.6f));
        c.AddState("Die", 1f, false, null, On<EnemyAnimationStateBehaviour>(CombatAnimation.Death));
        c.AddTransition("Any", "Die", "Die");
        c.AddTransition("Idle", "Attack", "Attack").AddTransition("Run", "Attack", "Attack").AddTransition("Attack", "Idle", "StopAttack");
        c.AddTransition("Idle", "Run", null, "IsRunning").AddTransition("Run", "Idle", null, "IsRunning", false);
        return c;
    }

    public static AnimatorController Spirit()
    {
        var c = new AnimatorController();
        c.AddState("Idle", 1f, true);
        return c;
    }
}
