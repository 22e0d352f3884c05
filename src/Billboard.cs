/*
 * Aligns this object's rotation with the world camera once, at start, so it faces the same way as
 * the camera.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    private Camera camera;

    private void Awake()
    {
        this.camera = Game.instance != null ? Game.instance.worldCamera : Camera.main;
    }

    private void Start()
    {
        this.transform.rotation = this.camera.transform.rotation;
    }
}
