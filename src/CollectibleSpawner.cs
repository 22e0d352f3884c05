/*
 * Holds inspector-set data for one collectible: its type, value and collected flag.
 */
using UnityEngine;

public class CollectibleSpawner : MonoBehaviour
{
    public Collectible.Type type;
    public int value;
    public bool isCollected;
}
