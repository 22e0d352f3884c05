/*
 * Reports whether the mouse is over anything the current EventSystem's raycasters hit, by
 * raycasting at Input.mousePosition and checking for any result.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class EventSystemUtils
{
    public static bool IsPointerOverUIObject()
    {
        var eventData = new PointerEventData(EventSystem.current) { position = Input.mousePosition };
        var results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventData, results);
        return results.Count > 0;
    }
}
