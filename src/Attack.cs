/*
 * Marks a circular hit area as belonging to the Enemy or Player side, and caches its required
 * circle collider on Awake.
 */
using UnityEngine;
using System;

[RequireComponent( typeof(CircleCollider2D) )]
public class Attack : MonoBehaviour {

    [Serializable]
    public enum Mask {
        Enemy,
        Player
    }

    public Mask mask;
    public CircleCollider2D collider;

    void Awake() {
        collider = GetComponent<CircleCollider2D>();
    }
}
