/*
 * An empty MonoBehaviour base class for inventory tab views such as EquipmentTabView.
 */
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UniRx.Triggers;

public class InventoryTabView : MonoBehaviour {
}
