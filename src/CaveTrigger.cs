/// <summary>
/// A GameTrigger that only holds a cave id for other code.
/// </summary>
public class CaveTrigger : GameTrigger {
    public string caveId;
}
