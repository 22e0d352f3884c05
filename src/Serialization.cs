/*
 * Serializable wrappers that let JsonUtility store a List or a Dictionary, keeping the dictionary
 * as parallel key and value lists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Serialization<T> {
    [SerializeField]
    List<T> list;

    public List<T> ToList() { return list; }

    public Serialization(List<T> list) {
        this.list = list;
    }
}

[Serializable]
public class Serialization<TKey, TValue> : ISerializationCallbackReceiver {
    [SerializeField]
    List<TKey> keyList;
    [SerializeField]
    List<TValue> valueList;

    Dictionary<TKey, TValue> dictionary;
    public Dictionary<TKey, TValue> ToDictionary() { return dictionary; }

    public Serialization(Dictionary<TKey, TValue> dictionary) {
        this.dictionary = dictionary;
    }

    public void OnBeforeSerialize() {
        // Keys and Values enumerate in matching order, so index i in each list forms one pair.
        keyList = new List<TKey>(dictionary.Keys);
        valueList = new List<TValue>(dictionary.Values);
    }

    public void OnAfterDeserialize() {
        // Lists of different lengths are cut to the shorter one, and a duplicate key makes Add
        // throw.
        var count = Math.Min(keyList.Count, valueList.Count);
        dictionary = new Dictionary<TKey, TValue>(count);
        for(var i = 0; i < count; ++i) {
            dictionary.Add(keyList[i], valueList[i]);
        }
    }
}
