/*
 * Serializable place type that adds no members to StaticWorldMapData.
 */
using System;

[System.Serializable]
public class StaticPlaceData : StaticWorldMapData
{
}
