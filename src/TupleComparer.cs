/*
 * Orders inventory tuples so that items of the chosen part type come first, strongest first by the
 * sum of health, defense, attack and magic. All other items follow, grouped in part-type enum
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CatQuest;
using CatQuest.Data.Static;
using CatQuestCE;
using DG.Tweening;
using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = System.Random;

public class TupleComparer : IComparer<InventoryWindow.Tuple>
{
    private EquipData.PartType sortType;

    public TupleComparer(EquipData.PartType type)
    {
        this.sortType = type;
    }

    /// <summary>
    /// Lets one comparer instance be reused for another part type.
    /// </summary>
    public void SetSortType(EquipData.PartType type)
    {
        this.sortType = type;
    }

    public int Compare(InventoryWindow.Tuple tuple1, InventoryWindow.Tuple tuple2) {
        Equipment item1 = tuple1.equipment;
        Equipment item2 = tuple2.equipment;
        
        if (item1.staticData.partType == sortType && item2.staticData.partType == sortType) {
            int s1 = item1.health + item1.defense + item1.attack + item1.magic;
            // The arguments are swapped to give descending order: sums 10 and 15 give
            // 15.CompareTo(10) = 1, which places item1 after item2.
            return (item2.health + item2.defense + item2.attack + item2.magic).CompareTo(s1);
        } else if (item1.staticData.partType == sortType) {
            return -1;
        } else if (item2.staticData.partType == sortType) {
            return 1;
        }

        return item1.staticData.partType.CompareTo(item2.staticData.partType);
    }
}
