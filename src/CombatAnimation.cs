// The animation clips whose start, progress and end a state of the player's or an enemy's animator reports.
public enum CombatAnimation { Attack, Hit, Death, Wake, Dash, TakeOff, Land }

public static class CombatAnimationCalls
{
    public static void Start(ICombatAnimationHandler h, CombatAnimation clip)
    {
        switch (clip)
        {
            case CombatAnimation.Attack: h.OnAttackAnimationStart(); break;
            case CombatAnimation.Hit: h.OnHitAnimationStart(); break;
            case CombatAnimation.Death: h.OnDeathAnimationStart(); break;
            case CombatAnimation.Wake: h.OnWakeAnimationStart(); break;
            case CombatAnimation.Dash: h.OnDashAnimationStart(); break;
            case CombatAnimation.TakeOff: h.OnTakeOffAnimationEnter(); break;
            case CombatAnimation.Land: h.OnLandAnimationEnter(); break;
        }
    }

    // progress: the state's normalized time; the attack hits once it passes hitTime.
    public static void Update(ICombatAnimationHandler h, CombatAnimation clip, float progress, float hitTime, ref bool hit)
    {
        if (clip == CombatAnimation.Land) h.OnLandAnimationUpdate(progress);
        if (clip != CombatAnimation.Attack) return;
        h.OnAttackAnimationUpdate(progress);
        if (!hit && progress >= hitTime)
        {
            hit = true;
            h.OnAttackAnimationHit();
        }
    }

    public static void End(ICombatAnimationHandler h, CombatAnimation clip)
    {
        switch (clip)
        {
            case CombatAnimation.Attack: h.OnAttackAnimationEnd(); break;
            case CombatAnimation.Hit: h.OnHitAnimationEnd(); break;
            case CombatAnimation.Death: h.OnDeathAnimationEnd(); break;
            case CombatAnimation.Wake: h.OnWakeAnimationEnd(); break;
            case CombatAnimation.Dash: h.OnDashAnimationEnd(); break;
            case CombatAnimation.TakeOff: h.OnTakeOffAnimationExit(); break;
            case CombatAnimation.Land: h.OnLandAnimationExit(); break;
        }
    }
}
