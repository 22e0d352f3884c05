/*
 * Serializable grid size in rows and columns, plus world width and height.
 */
using System;

[Serializable]
public class WorldGridSettings {
  public int rows;
  public int columns;
  public int worldWidth;
  public int worldHeight;
}
