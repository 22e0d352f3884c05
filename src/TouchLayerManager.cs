using System.Collections.Generic;
using Prime31.TouchKit;
using UnityEngine;

// Hands touches to the touch layers in order (moving the player, then dragging the camera).
public class TouchLayerManager : MonoBehaviour
{
    private List<ITouchLayer> m_Layers = new List<ITouchLayer>();

    void Start()
    {
        var cameraController = FindObjectOfType<CameraController>();
        m_Layers.Add(new MoveTouchLayer(cameraController, Game.instance.player));
        m_Layers.Add(new CameraTouchLayer(cameraController));
    }

    void Update()
    {
        foreach (var layer in m_Layers) layer.Update();
    }

    void LateUpdate()
    {
        foreach (var layer in m_Layers) layer.LateUpdate();
    }

    // A new touch goes to the first layer that takes it.
    public void TouchesBegan(List<TKTouch> touches)
    {
        foreach (var layer in m_Layers) {
            if (layer.OnTouchesBegan(touches)) return;
        }
    }
}
