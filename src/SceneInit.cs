/*
 * Scene component whose Awake does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneInit : MonoBehaviour {
    private void Awake()
	{
		
	}
}
