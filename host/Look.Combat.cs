// `look` in a fight: the enemies (their data and their HP bars), the player's bars, the texts shown in the world.
using System;
using System.Globalization;
using TMPro;
using UnityEngine;

public static partial class Look
{
    /// <summary>
    /// Prints the on-screen enemies first, then walks every object for bars, tells, orbs and world
    /// texts. The player's bars are printed only while at least one enemy is on screen.
    /// </summary>
    static void Combat()
    {
        // The invariant culture keeps a point as the decimal mark in positions, whatever the
        // machine's locale.
        var c = CultureInfo.InvariantCulture;
        var enemies = Game.instance.gameData.world.enemies.FindAll(e => OnScreen(e.GetPosition()));
        foreach (var e in enemies)
            Console.WriteLine(string.Format(c, "enemy: {0} level {1} hp {2}/{3} at ({4:0.##}, {5:0.##})", e.staticData.enemyId, e.data.bio.level,
                e.data.combat.currentHealth.Value, e.data.combat.hp.Value, e.GetPosition().x, e.GetPosition().y));
        foreach (var go in Objects())
        {
            if (!go.activeInHierarchy) continue;
            if (go.GetComponent<EnemyHpBar>() != null) Console.WriteLine("enemy hp bar: " + Fraction(go.transform, "foregroundBar"));
            // The player bars print only when enemies.Count > 0, which ties them to an on-screen
            // enemy and not to the bar's own state.
            if (go.GetComponent<PlayerHpBar>() != null && enemies.Count > 0) Console.WriteLine("player hp bar: " + Fraction(go.transform, "hpForegroundBar"));
            if (go.GetComponent<PlayerManaBar>() != null && enemies.Count > 0) Console.WriteLine("player mana bar: " + Fraction(go.transform, "foregroundBar"));
            var tell = go.GetComponent<EnemyTell>();
            // Tell progress becomes a percentage. For example, 0.456 becomes 45.6, which rounds to
            // 46%.
            if (tell != null) Console.WriteLine("enemy tell: " + Mathf.RoundToInt(100f * tell.progress.Value) + "%");
            var orb = go.GetComponent<Collectible>();
            if (orb != null && orb.isActive && OnScreen(orb.GetPosition())) Console.WriteLine(string.Format(c, "orb: {0} {1} at ({2:0.##}, {3:0.##})", orb.type, orb.value, orb.GetPosition().x, orb.GetPosition().y));
            var text = go.GetComponent<TextMeshPro>();
            // A world text is skipped when it is disabled, fully transparent or empty.
            if (text != null && text.enabled && text.alpha > 0f && !string.IsNullOrEmpty(text.text)) Console.WriteLine("world text: " + text.text);
        }
    }

    static bool OnScreen(Vector3 position)
    {
        var v = Game.instance.worldCamera.WorldToViewportPoint(position);
        // The point is on screen only when it is in front of the camera (z > 0) and within 0 to 1
        // on both viewport axes.
        return v.z > 0f && v.x >= 0f && v.x <= 1f && v.y >= 0f && v.y <= 1f;
    }

    // A bar's filled part: its width over the width of the bar's background.
    static string Fraction(Transform bar, string part)
    {
        // The full width comes from the background's rect, while the filled width comes from the
        // part's sizeDelta.x.
        var full = ((RectTransform)bar.Find("backgroundBar")).rect.width;
        var width = ((RectTransform)bar.Find(part)).sizeDelta.x;
        // For example, a full width of 200 and a part width of 50 give 25%. A zero full width
        // gives 0% instead of a division by zero.
        return Mathf.RoundToInt(full > 0f ? 100f * width / full : 0f) + "%";
    }
}
