/// <summary>
/// Row and column pair for a world grid cell, with an origin at (0, 0), component-wise addition and
/// an equality check on both fields.
/// </summary>
public struct WorldGridCellCoord {

  public static WorldGridCellCoord origin {
    get {
      return new WorldGridCellCoord { r = 0, c = 0 };
    }
  }

  public static WorldGridCellCoord operator +(WorldGridCellCoord a, WorldGridCellCoord b) {
    return new WorldGridCellCoord { r = a.r + b.r, c = a.c + b.c };
  }

  public static bool Equals(WorldGridCellCoord a, WorldGridCellCoord b) {
    return a.r == b.r && a.c == b.c;
  }

  public int r;
  public int c;

}
