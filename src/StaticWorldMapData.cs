/*
 * Holds a display name, sprite and description for one world map entry.
 */
using UnityEngine;

[System.Serializable]
public class StaticWorldMapData : ScriptableObject
{
    public string name;
    public Sprite sprite;
    public string description; 
}
