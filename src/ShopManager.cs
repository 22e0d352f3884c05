/*
 * MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using Rewired;
public class ShopManager : MonoBehaviour {

	void Start () {
	}
	void Update()
	{
		
	}
}
