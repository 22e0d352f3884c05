/// <summary>
/// The callbacks CombatAnimationState makes: start and end for each clip, progress each frame for
/// attack and land, and one hit for attack. TakeOff and Land use Enter and Exit names.
/// </summary>
public interface ICombatAnimationHandler
{
    void OnAttackAnimationStart();
    void OnAttackAnimationUpdate(float progress);
    void OnAttackAnimationHit();
    void OnAttackAnimationEnd();
    void OnHitAnimationStart();
    void OnHitAnimationEnd();
    void OnDeathAnimationStart();
    void OnDeathAnimationEnd();
    void OnWakeAnimationStart();
    void OnWakeAnimationEnd();
    void OnDashAnimationStart();
    void OnDashAnimationEnd();
    void OnTakeOffAnimationEnter();
    void OnTakeOffAnimationExit();
    void OnLandAnimationEnter();
    void OnLandAnimationUpdate(float t);
    void OnLandAnimationExit();
}
