/*
 * Serializable record tying a tab's button and id to its views and widget.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TabInfo
{
    public Button button;
    public int buttonId;
    public RectTransform view;
    public RectTransform detailView;
    public InventoryTabWidget tab;
}
