/*
 * Gathers combat entities whose hit boxes touch this collider while a search is running.
 * StartSearchForTargets clears the list, records the caster's side and turns on rigidbody
 * simulation. As a result, trigger callbacks only arrive until StopSearchForTargets turns it off.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class EffectShapePart : MonoBehaviour {
    public List<ICombatEntity> targets = new List<ICombatEntity>();

    private bool updateTargets = false;
    private bool sourceIsPlayer;
    private Rigidbody2D rb;

    private int enemyHitBoxLayer;
    private int playerHitBoxLayer;

    private void Awake() {
        rb = GetComponent<Rigidbody2D>();
        // A never-sleeping body keeps reporting trigger contacts while it stays still.
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
        rb.simulated = false;

        enemyHitBoxLayer = LayerMask.NameToLayer(GameObjectLayer.EnemyHitBox);
        playerHitBoxLayer = LayerMask.NameToLayer(GameObjectLayer.PlayerHitBox);
    }

    public void StartSearchForTargets(bool sourceIsPlayer) {
        targets.Clear();
        updateTargets = true;
        this.sourceIsPlayer = sourceIsPlayer;
        rb.simulated = true;
    }

    public void StopSearchForTargets() {
        updateTargets = false;
        rb.simulated = false;
    }

    private void OnTriggerEnter2D(Collider2D other) {
        // A player source collects enemy hit boxes, and any other source collects player hit
        // boxes. Repeat entries are not filtered.
        if (other.gameObject.layer == (sourceIsPlayer ? enemyHitBoxLayer : playerHitBoxLayer)) {
            targets.Add(other.gameObject.GetComponentInParent<ICombatEntity>());
        }
    }
}
