// The animator controllers of the player, the spirit and the enemies (the states, their lengths and transitions).
using UnityEngine;

public static partial class Animators
{
    /// <summary>
    /// Wraps a combat clip and its hit time in a new player state behaviour, with a hit time of 0.5
    /// unless one is given. Each call goes through Clip, which creates a fresh instance, so no two
    /// states share a behaviour.
    /// </summary>
    static PlayerAnimationStateBehaviour On(CombatAnimation clip, float hitTime = 0.5f) =>
        Clip<PlayerAnimationStateBehaviour>(b => b.state = new CombatAnimationState { clip = clip, hitTime = hitTime });

    /// <summary>
    /// This is the enemy twin of On: it uses the same clip and hit time with the enemy behaviour
    /// type. The enemy attack below passes 0.6 in place of the 0.5 default.
    /// </summary>
    static EnemyAnimationStateBehaviour OnEnemy(CombatAnimation clip, float hitTime = 0.5f) =>
        Clip<EnemyAnimationStateBehaviour>(b => b.state = new CombatAnimationState { clip = clip, hitTime = hitTime });

    public static AnimatorController Player()
    {
        var c = new AnimatorController();
        c.AddState("Idle", 1f, true);
        // Run gets two Footstep events, at 0 and at 0.25. That puts one at the start of its 0.5
        // loop and one halfway through it, so each pass of the loop fires both.
        c.AddState("Run", 0.5f, true).AddEvent(0f, "Footstep").AddEvent(0.25f, "Footstep");
        c.AddState("Attack", 0.4f, false, "Idle", On(CombatAnimation.Attack, 0.5f)).AddEvent(0.1f, "Slash");
        c.AddState("Hit", 0.3f, false, "Idle", On(CombatAnimation.Hit));
        // Die is the only state here with null where the others name the state that follows. It
        // leaves only through the Wake trigger added below, and Wake then returns to Idle.
        c.AddState("Die", 1f, false, null, On(CombatAnimation.Death));
        c.AddState("Wake", 1.5f, false, "Idle", On(CombatAnimation.Wake));
        // Dash also carries DashHitBoxOff, which turns the player's hit box off on entering the
        // state and back on when leaving it.
        c.AddState("Dash", 0.3f, false, "Idle", On(CombatAnimation.Dash), ScriptableObject.CreateInstance<DashHitBoxOff>()).AddEvent(0f, "Roll");
        // TakeOff runs on into the looping Fly, and Fly leaves only through the Land trigger.
        c.AddState("TakeOff", 0.5f, false, "Fly", On(CombatAnimation.TakeOff)).AddEvent(0f, "Takeoff");
        c.AddState("Fly", 1f, true);
        c.AddState("Land", 0.5f, false, "Idle", On(CombatAnimation.Land)).AddEvent(0.4f, "Land");
        // The Any source lets the Die trigger cut in from every state.
        c.AddTransition("Any", "Die", "Die").AddTransition("Die", "Wake", "Wake");
        // Idle and Run share the same four ways out: the Hit trigger, Dash and Attack while their
        // bools are set, and TakeOff on the Fly trigger.
        foreach (var from in new[] { "Idle", "Run" })
            c.AddTransition(from, "Hit", "Hit").AddTransition(from, "Dash", null, "IsDashing").AddTransition(from, "Attack", null, "IsAttacking")
             .AddTransition(from, "TakeOff", "Fly");
        // An attack can be cut short by a dash, but no other transition leaves Attack early.
        c.AddTransition("Attack", "Dash", null, "IsDashing");
        // The same IsRunning bool drives both directions: true takes Idle to Run, and false takes
        // Run back to Idle.
        c.AddTransition("Idle", "Run", null, "IsRunning").AddTransition("Run", "Idle", null, "IsRunning", false);
        c.AddTransition("Fly", "Land", "Land");
        return c;
    }

    public static AnimatorController Enemy()
    {
        var c = new AnimatorController();
        c.AddState("Idle", 1f, true);
        c.AddState("Run", 0.5f, true);
        c.AddState("Attack", 0.8f, false, "Idle", OnEnemy(CombatAnimation.Attack, 0.6f));
        c.AddState("Die", 1f, false, null, OnEnemy(CombatAnimation.Death));
        c.AddTransition("Any", "Die", "Die");
        // An attack starts from Idle or Run on its trigger. StopAttack can end it early; otherwise
        // it returns to Idle after its 0.8 length.
        c.AddTransition("Idle", "Attack", "Attack").AddTransition("Run", "Attack", "Attack").AddTransition("Attack", "Idle", "StopAttack");
        c.AddTransition("Idle", "Run", null, "IsRunning").AddTransition("Run", "Idle", null, "IsRunning", false);
        return c;
    }

    public static AnimatorController Spirit()
    {
        var c = new AnimatorController();
        // The spirit has a single looping Idle state and no transitions.
        c.AddState("Idle", 1f, true);
        return c;
    }
}
