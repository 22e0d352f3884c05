/// <summary>
/// A GameTrigger subtype that adds no members.
/// </summary>
public class MewGameEndExitTrigger : GameTrigger
{

}
