/*
 * What combat code needs from a fighter: data, stats, hitbox, position, knockback and outcome.
 */
using UnityEngine;

public interface ICombatEntity
{
    BodyTint bodyTint { get; }
    CombatData GetCombatData();
    Collider2D GetHitbox();
    Vector3 GetPosition();
    Stats GetStats();
    Attack GetAttack();
    void Knockback(Vector3 direction);
    void Win();
    void Lose();
}
