// `look` at the gear and skills: what the player owns and wears, the stats, the sprites the player's parts show, the skills learnt.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Look
{
    static void Gear()
    {
        var p = Game.instance.gameData.player;
        var items = new List<string>();
        foreach (var e in p.equipment.obtained.Values)
            items.Add(e.staticData.name + " level " + e.level.Value + (Array.IndexOf(p.equipment.equipped, e.staticData.partId) >= 0 ? " (worn)" : ""));
        if (items.Count == 0) return;
        var sprites = new List<string>();
        foreach (var r in Game.instance.player.transform.Find("Container/Parts").GetComponentsInChildren<SpriteRenderer>(true))
            if (r.sprite != null && r.sprite.name != "" && !sprites.Contains(r.sprite.name)) sprites.Add(r.sprite.name);
        Console.WriteLine("gear: " + string.Join(", ", items) + "; attack " + p.combat.attack.Value + " magic " + p.combat.magic.Value +
            " defence " + p.combat.defence.Value + " hp " + p.combat.hp.Value);
        Console.WriteLine("player sprites: " + string.Join(", ", sprites));
    }

    // The skills learnt, their levels and the cast slot (1-4) each one is in.
    static void Skills()
    {
        var s = Game.instance.gameData.player.skills;
        if (s.obtained.Count == 0) return;
        var list = new List<string>();
        foreach (var skill in s.obtained)
            list.Add(skill.data.skillId + " level " + skill.level + (s.equipped.IndexOf(skill) < 0 ? "" : " in slot " + (s.equipped.IndexOf(skill) + 1)));
        Console.WriteLine("skills: " + string.Join(", ", list));
    }
}
