/*
 * Holds a StaticPlaceData reference set in the Inspector; it has no behaviour of its own.
 */
using UnityEngine;

public class WorldMapObject : MonoBehaviour
{
    public StaticPlaceData place; 
}
