/*
 * Describes a chest trigger: respawn time, pool id, type and level settings. The effective level
 * is picked from two configured values. Awake sets the child sprites from the chest type.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ChestTrigger : GameTrigger {
    public int respawnTime;
    public string chestPoolId;
    public bool randomizeLevel;

    public bool useMewSettings;

    public ChestType type;

    [Range(1, 99), FormerlySerializedAs("level")]
    public int baseLevel = 1;

    [Range(1, 100)]
    public int minLevel = 1;

    [Range(1, 100)]
    public int maxLevel = 10;

    [Range(1, 99)]
    public int mewLevel = 1;

    /// <summary>
    /// A mew game uses mewLevel only if useMewSettings is on. For example, baseLevel 3 and mewLevel
    /// 7 give 7 only in a mew game, and 3 otherwise.
    /// </summary>
    public int level {
        get {
            if (useMewSettings) {
                return Game.instance.gameData.mew.isMewGame ? mewLevel : baseLevel;
            }

            return baseLevel;
        }
    }

    protected override void Awake() {
        base.Awake();

        // Expects at least two child SpriteRenderers. The first shows the chest, and the second is
        // shown for visible types and hidden for Invisible.
        var renderers = GetComponentsInChildren<SpriteRenderer>();
        switch (type) {
            case ChestType.Regular:
                renderers[0].sprite = SpriteLoader.Get("Sprites/foreground", "chest_regular");
                renderers[1].enabled = true;
                break;
            case ChestType.Gold:
                renderers[0].sprite = SpriteLoader.Get("Sprites/foreground", "chest_gold");
                renderers[1].enabled = true;
                break;
            case ChestType.Invisible:
                renderers[0].enabled = false;
                renderers[1].enabled = false;
                break;
        }
    }
}
