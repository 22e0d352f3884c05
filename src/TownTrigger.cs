/*
 * A GameTrigger that only holds a town id for other code.
 */
using UnityEngine;

public class TownTrigger : GameTrigger {
    public string townId;
}
