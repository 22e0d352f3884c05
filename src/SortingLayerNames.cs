/// <summary>
/// Sorting layer name strings, kept as mutable static fields for shared use.
/// </summary>
public static class SortingLayerNames {
    public static string WorldAssets = "world assets";
    public static string Roads = "Roads";
    public static string VFX = "VFX";
}
