/*
 * A GameTrigger that only holds a skill id for other code to read.
 */
using UnityEngine;

public class ArcaneTempleTrigger : GameTrigger {
    public string skillId;
}
