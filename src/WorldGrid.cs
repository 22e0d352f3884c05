/*
 * Splits a rectangular world into a rows-by-columns grid and keeps only the cells around the
 * player active. Elements are placed into cells by position. Init activates the first block; after
 * that, each UpdatePlayerPosition that enters a new cell marks the old block for deactivation and
 * the new one for activation, then resolves both together so cells in both keep their state. Cells
 * notify their elements of each change, and UpdateElementPosition moves an element across cell
 * boundaries. Rows grow downward: world y is negated, so the grid spans y from 0 to -worldHeight.
 */
using System;
using GardaroUtils;
using UnityEngine;

public class WorldGrid
{
    /// <summary>
    /// Row-major: a cell's index is row * columns + column.
    /// </summary>
    WorldGridCell[] cells;
    const int MAX_ACTIVE_CELLS = 12;
    /// <summary>
    /// Twelve is the centre cell plus the eleven offsets, so these arrays cannot overflow.
    /// </summary>
    WorldGridCell[] adjacentCells = new WorldGridCell[MAX_ACTIVE_CELLS];
    int adjacentCellCount = 0;
    WorldGridCell[] activeCells = new WorldGridCell[MAX_ACTIVE_CELLS];
    int activeCellCount = 0;

    /// <summary>
    /// Room for a full deactivation block plus a full activation block, 12 + 12.
    /// </summary>
    WorldGridCell[] cellChangeBuffer = new WorldGridCell[MAX_ACTIVE_CELLS * 2];
    int cellChangeCount = 0;

    /// <summary>
    /// Player's cell at the last update; UpdatePlayerPosition acts only when the new cell differs.
    /// </summary>
    WorldGridCellCoord lastCoord = WorldGridCellCoord.origin;
    bool isInit = false;

    public WorldGrid(WorldGridSettings settings) : this(settings.rows, settings.columns, settings.worldWidth, settings.worldHeight)
    {
    }

    public WorldGrid(int rows, int columns, float worldWidth, float worldHeight)
    {
        this.rows = rows;
        this.columns = columns;
        this.worldWidth = worldWidth;
        this.worldHeight = worldHeight;

        cellHeight = worldHeight / rows;
        cellWidth = worldWidth / columns;

        cells = new WorldGridCell[rows * columns];
        for (int i=0; i<cells.Length; i++)
        {
            cells[i] = new WorldGridCell(CoordFromIndex(i));
        }
    }

    public int rows
    {
        private set; get;
    }

    public int columns
    {
        private set; get;
    }

    public float worldWidth
    {
        private set; get;
    }

    public float worldHeight
    {
        private set; get;
    }

    public float cellWidth
    {
        private set; get;
    }

    public float cellHeight
    {
        private set; get;
    }

    /// <summary>
    /// Marks and resolves each cell of the player's block at once; nothing is deactivated, so cells
    /// already active elsewhere stay active.
    /// </summary>
    public void Init(Vector3 playerPos)
    {
        var coord = FromPosition(playerPos);
        lastCoord = coord;
        UpdateActiveCells(coord);

        // this is the initial amount of cells that we want to activate when the grid first initializes.

        for (int i = 0; i < activeCellCount; i++)
        {
           activeCells[i].MarkActivate();
           activeCells[i].Resolve();
        }
    }

    /// <summary>
    /// lastCoord is kept, so afterwards UpdatePlayerPosition from the same cell activates nothing;
    /// Init brings the grid back.
    /// </summary>
    public void Reset()
    {
        for (int i=0; i<cells.Length; i++)
        {
            cells[i].Reset();
        }

        activeCellCount = 0;
    }

    public WorldGridCell GetCellAt(WorldGridCellCoord coord)
    {
        return GetCellAt(coord.r, coord.c);
    }

    public WorldGridCell GetCellAt(int row, int column)
    {
        // Row and column must be in range: with 4 columns, (1, 4) reads index 8, which is cell (2,
        // 0).
        return cells[ToIndex(row, column)];
    }

    public WorldGridCell GetCellAt(int index)
    {
        return cells[index];
    }

    public void UpdatePlayerPosition(Vector3 pos)
    {
        var newCoord = FromPosition(pos);
        
        if (!WorldGridCellCoord.Equals(newCoord, lastCoord))
        {
            // we need to activate/deactivate cells
            cellChangeCount = 0;

            // deactivate current active cells
            for (int i = 0; i < activeCellCount; i++)
            {
                activeCells[i].MarkDeactivate();
                // Old cells are only marked here; nothing changes until the resolve pass.
                cellChangeBuffer[cellChangeCount++]=activeCells[i];
            }


            UpdateActiveCells(newCoord);

            // activate new cells
            for (int i = 0; i < activeCellCount; i++)
            {
                activeCells[i].MarkActivate();
                // A cell in both blocks now carries both marks and Resolve leaves it active with
                // no callbacks; it sits in the buffer twice, and the second Resolve finds no
                // marks.
                cellChangeBuffer[cellChangeCount++]=activeCells[i];
            }

            // Resolve the changes.
            for(int i=0;i<cellChangeCount;i++) cellChangeBuffer[i].Resolve();
        }

        lastCoord = newCoord;
    }

    /// <summary>
    /// The element must already be in a cell via AddElement. Removing before adding matters:
    /// RemoveElement clears element.cell and AddElement then sets the new cell.
    /// </summary>
    public void UpdateElementPosition(IWorldGridCellElement element)
    {
        var coord = FromPosition(element.GetPosition());
        var destCell = GetCellAt(coord.r, coord.c);
        var origCell = element.cell;

        if (destCell != origCell)
        {
            origCell.RemoveElement(element);
            destCell.AddElement(element);
            if (!origCell.isActive && destCell.isActive)
            {
                element.OnGridCellBecameActive();
            }

            if (origCell.isActive && !destCell.isActive)
            {
                element.OnGridCellBecameInactive();
            }
        }
    }

    /// <summary>
    /// The chosen cell tells the element at once whether it is active.
    /// </summary>
    public void AddElement(IWorldGridCellElement element)
    {
        var coord = FromPosition(element.GetPosition());
        var cell = GetCellAt(coord.r, coord.c);

        cell.AddElement(element);
    }

    private void UpdateAdjacentCells(WorldGridCellCoord coord)
    {
        adjacentCellCount = 0;

        for (int i=0; i<offsets.Length; i++)
        {
            var newCoord = coord + offsets[i];

            // Offsets leaving the grid are skipped, so the block shrinks at edges; in row 0 the
            // six cells above are dropped.
            bool exists = newCoord.c >= 0 && newCoord.c < columns && newCoord.r >= 0 && newCoord.r < rows;

            if (exists)
            {
                adjacentCells[adjacentCellCount] = GetCellAt(newCoord);
                adjacentCellCount++;
            }
        }
    }

    private void UpdateActiveCells(WorldGridCellCoord coord)
    {
        activeCellCount = 0;

        bool exists = coord.c >= 0 && coord.c < columns && coord.r >= 0 && coord.r < rows;
        if (exists)
        {
            activeCells[activeCellCount++] = GetCellAt(coord);
        }

        UpdateAdjacentCells(coord);

        for (int i=0; i<adjacentCellCount; i++) activeCells[activeCellCount++] = adjacentCells[i];
    }

    private WorldGridCellCoord FromPosition(Vector3 pos)
    {
        // With worldHeight 100 and 10 rows, y = -37 gives row 3, y = 5 clamps to row 0 and y =
        // -150 to row 9; clamping keeps every position inside the grid.
        int row = Mathf.FloorToInt(Mathf.Clamp(-pos.y, 0f, worldHeight - cellHeight) / cellHeight);
        int column = Mathf.FloorToInt(Mathf.Clamp(pos.x, 0f, worldWidth - cellWidth) / cellWidth);

        return new WorldGridCellCoord{ r = row, c = column };
    }

    int ToIndex(int row, int column)
    {
        return row * columns + column;
    }

    WorldGridCellCoord CoordFromIndex(int index)
    {
        return new WorldGridCellCoord{ r=index/columns, c=index % columns};
    }

    /// <summary>
    /// Two rows above, one below, one column each side, centre excluded: with the centre, a 4-row
    /// by 3-column active block.
    /// </summary>
    WorldGridCellCoord[] offsets = new WorldGridCellCoord[]{
        new WorldGridCellCoord{ r=-2,  c=-1},
        new WorldGridCellCoord{ r=-2,  c=0},
        new WorldGridCellCoord{ r=-2,  c=1},
        new WorldGridCellCoord{ r=-1,  c=-1},
        new WorldGridCellCoord{ r=-1,  c=0},
        new WorldGridCellCoord{ r=-1,  c=1},
        new WorldGridCellCoord{ r=0,  c=-1},
        new WorldGridCellCoord{ r=0,  c=1},
        new WorldGridCellCoord{ r=1,   c=-1},
        new WorldGridCellCoord{ r=1,   c=0},
        new WorldGridCellCoord{ r=1,   c=1}
    };

    /// <summary>
    /// Debug.DrawLine without a duration lasts one frame, so this must run every frame to stay
    /// visible. It draws the whole grid in white, outlines each cell green if active or red if not,
    /// and circles elements that are Enemy.
    /// </summary>
    public void DrawDebugGrid()
    {
        for (int c = 0; c <= columns; c++)
        {
            float x = (c * cellWidth);
            Debug.DrawLine(new Vector3(x, 0f), new Vector3(x, rows * -cellHeight), Color.white);
        }
        for (int r = 0; r <= rows; r++)
        {
            float y = (r * cellHeight);
            Debug.DrawLine(new Vector3(0f, -y), new Vector3(columns * cellWidth, -y), Color.white);
        }

        for (int i=0; i < cells.Length; i++)
        {
            var cell = cells[i];
            var col = cell.coords.c ;
            var row = cell.coords.r ;
            float x = (col * cellWidth);
            float y = (row * -cellHeight);

            Color color;

            if(cell.isActive)
            {
                color = Color.green;
            }
            else
            {
                color = Color.red;
            }

            Debug.DrawLine(new Vector3(x, y), new Vector3(x + cellWidth, y), color);
            Debug.DrawLine(new Vector3(x, y), new Vector3(x, y-cellHeight), color);
            Debug.DrawLine(new Vector3(x + cellWidth, y), new Vector3(x + cellWidth, y-cellHeight), color);
            Debug.DrawLine(new Vector3(x, y-cellHeight), new Vector3(x + cellWidth, y - cellHeight), color);

            foreach (var el in cell.elements)
            {
                if (el as Enemy != null)
                {
                    DebugExtension.DebugCircle(el.GetPosition(), Vector3.back, color, 0.3f, 0f, true);
                }
            }
        }
    }
}
