/*
 * Layer names kept as strings in one place, so all code that looks up layers by name uses the same
 * spelling.
 */
using UnityEngine;

public static class GameObjectLayer {
    public static string GameTrigger = "GameTrigger";
    public static string PlayerMover = "PlayerMover";
    public static string PlayerMoverFlying = "PlayerMoverFlying";
    public static string PlayerHitBox = "PlayerHitBox";
    public static string EnemyHitBox = "EnemyHitBox";
    public static string Clickable = "Clickable";
    public static string Collectible = "Collectible";

}
