/*
 * An object placed in a WorldGridCell, told when its cell activates, deactivates or resets.
 */
using UnityEngine;

public interface IWorldGridCellElement
{
    WorldGridCell cell { get; set; }
    Vector3 GetPosition();
    void OnGridCellBecameActive();
    void OnGridCellBecameInactive();
    void OnGridCellReset();
}
