/*
 * Stores StaticSkillData entries in a ScriptableObject list that is read and edited by index.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class SkillDatabase : ScriptableObject
{
    [SerializeField]
    public List<StaticSkillData> database;

    public int Count
    {
        get
        {
            return database.Count;
        }
    }

    /// <summary>
    /// A freshly created asset may have no list, so one is made here; Count, Add and the index
    /// accessors would otherwise throw.
    /// </summary>
    void OnEnable()
    {
        if (database == null)
        {
            database = new List<StaticSkillData>();
        }
    }

    public void Add(StaticSkillData skill)
    {
        database.Add(skill);
    }

    public void Remove(StaticSkillData skill)
    {
        database.Remove(skill);
    }

    public void RemoveAt(int index)
    {
        database.RemoveAt(index);
    }

    /// <summary>
    /// An index outside 0..Count-1 throws.
    /// </summary>
    public StaticSkillData GetSkillData(int index)
    {
        return database[index];
    }
}
