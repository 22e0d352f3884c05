/*
 * A GameTrigger that holds a skill id and a linked altar reference as plain data.
 */
using UnityEngine;

public class ArcaneAltarTrigger : GameTrigger {
    public string skillId;

    public ArcaneAltar altar;
}
