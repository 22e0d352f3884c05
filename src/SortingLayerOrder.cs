/// <summary>
/// Sorting order constants, where lower values draw further back, so Roads (-10) sits behind
/// MoveMarker (-1).
/// </summary>
public static class SortingLayerOrder {
    public static int Roads = -10;
    public static int EnemyTell = -5;
    public static int SkillRange = -2;
    public static int MoveMarker = -1;

    // Dynamic Objects
    public static int BackLine = -4;
    public static int FrontLine = -3;
}
