// MainWorldMap's free combat: enemies that are not a quest's (a ratty field and a cat mage).
using UnityEngine;

public static partial class Scenes
{
    static void CombatField(GameObject spawners)
    {
        Spawner(spawners, "field_spawner", "ratty", false, 3, new Vector3(-4f, 5f, 0f));
        Spawner(spawners, "field_mage_spawner", "cat_mage", false, 1, new Vector3(5f, -6f, 0f));
    }
}
