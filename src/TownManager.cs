/*
 * Loads town definitions from the Towns database on Awake and serves them by id; an unknown id
 * logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
public class TownManager : MonoBehaviour {

	Dictionary<string, StaticTownData> towns;
	void Awake()
    {
		LoadTownData();
	}

	void LoadTownData()
    {
        towns = XMLUtils.LoadDatabase<StaticTownData>("Database/Towns");
	}
	/// <summary>
	/// Debug aid that logs each town as JSON.
	/// </summary>
	void DumpTowns (){
		foreach (var town in towns.Values) {
			Debug.Log (JsonUtility.ToJson (town));
		}
	}
	public StaticTownData GetTown (string id) 
    {
        StaticTownData town;
        if (towns.TryGetValue(id, out town)) {
			return town;
		} 
        else 
        {
            Debug.LogErrorFormat ("TownDatabase::GetTown - no town found for id: {0}", id);
			return null;
		}
	}
}
