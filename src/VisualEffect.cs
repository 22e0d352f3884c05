// identifiers for visual effects
public static class VisualEffect 
{
  /// <summary>
  /// Each value equals its field name and is used as an effect id.
  /// </summary>
  public static string Exclamation = "Exclamation";
  public static string Dying = "Dying";
}
