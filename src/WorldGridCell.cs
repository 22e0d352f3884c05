/*
 * One grid cell: holds its elements, tracks whether it is active and tells each element when that
 * changes. Activation is two-step: MarkActivate and MarkDeactivate only set flags and Resolve
 * applies them.
 */
using System.Collections.Generic;
using GardaroUtils;

public class WorldGridCell
{
    List<IWorldGridCellElement> _elements = new List<IWorldGridCellElement>();
    bool toBeActivated = false;
    bool toBeDeactivated = false;

    public WorldGridCell(WorldGridCellCoord coords)
    {
        this.coords = coords;
    }

    public bool isActive
    {
        private set; get;
    }

    public List<IWorldGridCellElement> elements
    {
        get
        {
            // Returns the live list itself, not a copy.
            return _elements;
        }
    }

    public WorldGridCellCoord coords
    {
        private set; get;
    }

    private void Activate()
    {
        // Notifies only on a real change, so repeated calls send nothing.
        if (!isActive)
        {
            isActive = true;
            int count = _elements.Count;
            for (int i=0; i<count; i++) _elements[i].OnGridCellBecameActive();
        }
    }

    private void Deactivate()
    {
        if (isActive)
        {
            isActive = false;
            int count = _elements.Count;
            for (int i=0; i<count; i++) _elements[i].OnGridCellBecameInactive();
        }
    }

    /// <summary>
    /// The element is told the cell's current state right away, active or not.
    /// </summary>
    public void AddElement(IWorldGridCellElement element)
    {
        element.cell = this;
        _elements.Add(element);

        if (isActive)
        {
            element.OnGridCellBecameActive();
        }
        else
        {
            element.OnGridCellBecameInactive();
        }
    }

    public void RemoveElement(IWorldGridCellElement element)
    {
        // If the element is absent the list is unchanged, but element.cell is still cleared.
        _elements.Remove(element);
        element.cell = null;
    }

    public void RemoveElements()
    {
        int count = _elements.Count;
        for (int i=0; i<count; i++)
        {
            _elements[i].cell = null;
        }

        _elements.Clear();
    }

    public void MarkActivate()
    {
        toBeActivated = true;
    }

    public void MarkDeactivate()
    {
        toBeDeactivated = true;
    }

    public void Resolve()
    {
        // Both marks cancel: the flags are cleared and the state stays as it was, with no
        // callbacks.
        if (toBeActivated && toBeDeactivated) // this shouldn't happen
        {
            toBeActivated = false;
            toBeDeactivated = false;

            return;
        }

        // Resolve any pending changes
        if (toBeDeactivated)
        {
            Deactivate();
            toBeDeactivated = false;
        }

        if (toBeActivated)
        {
            Activate();
            toBeActivated = false;
        }
    }

    public void Reset()
    {
        int count = _elements.Count;
        // Elements hear of the reset while still linked to this cell; then links are cleared and
        // the cell ends inactive without Deactivate callbacks.
        for (int i=0;i<count;i++) _elements[i].OnGridCellReset();
        
        RemoveElements();

        toBeActivated = false;
        toBeDeactivated = false;
        isActive = false;
    }
}
