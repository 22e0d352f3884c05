/*
 * Creates one inactive instance per NPC prefab under the panel system during Awake, and hands them
 * out by id. ids and prefabs are parallel arrays. GetNPC activates and returns the same instance
 * each time, or logs and returns null for an unknown id.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCManager : MonoBehaviour
{
    [SerializeField]
    string[] ids;
    [SerializeField]
    GameObject[] prefabs;
    
    Dictionary<string, GameObject> npcObjects = new Dictionary<string, GameObject>();

    void Awake()
    {
        for (int i = 0, length = ids.Length; i < length; ++i) {
            var npc = GameObject.Instantiate(prefabs[i]);
            npc.SetActive(false);
            npc.transform.SetParent(Game.instance.guiSystem.panelSystem.transform, false);
            // A duplicate id makes Add throw.
            npcObjects.Add(ids[i], npc);
        }
        ids = null;
    }

    public GameObject GetNPC(string id)
    {
        GameObject ret;
        if (npcObjects.TryGetValue(id, out ret))
        {
            ret.SetActive(true);

            return ret;
        }
        else
        {
            Debug.LogErrorFormat("NPCManager::GetNPC - npc id {0} not found", id);
        }
        return null;
    }
}
