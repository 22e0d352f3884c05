/*
 * Pans a camera with one-finger drags and tracks a two-finger zoom state. The first single touch
 * claims its finger id. Each later move of that finger turns the previous and current screen
 * positions into world points and moves the camera by their difference. When touches end, the
 * dragging finger is removed or the set is emptied, and the state goes back to Default. With no
 * camera controller, every handler does nothing, and the began and moved handlers return false.
 */
using System.Collections.Generic;
using Prime31.TouchKit;
using UnityEngine;

public class CameraTouchLayer : ITouchLayer {
    public enum State {
        Default,
        Dragging,
        Zooming,
        Max,
    }

    private CameraController m_CameraController;
    /// <summary>
    /// Finger ids allowed to pan. HandleSingleTouchDown adds at most one id, so only the first
    /// finger down drags.
    /// </summary>
    private HashSet<int> m_TouchIDSet = new HashSet<int>();

    private State m_State = State.Default;

    public CameraTouchLayer(CameraController cameraController) {
        m_CameraController = cameraController;
    }

    public bool handlesCancelledTouchMove => true;

    private void HandleSingleTouchDown(TKTouch touch) {
        if (0 < m_TouchIDSet.Count) {
            return;
        }

        m_TouchIDSet.Add(touch.fingerId);
    }

    private void HandleSingleTouchDrag(TKTouch touch) {
        if (!m_TouchIDSet.Contains(touch.fingerId)) {
            return;
        }

        var previousWorldPos = m_CameraController.ScreenToWorldPoint(touch.previousPosition);
        var currentWorldPos = m_CameraController.ScreenToWorldPoint(touch.position);
        // The delta is current minus previous world point. For example, a finger moving from world
        // (2,0) to (3,0) passes (1,0) to Move.
        var delta = currentWorldPos - previousWorldPos;
        m_CameraController.Move(delta);
        m_State = State.Dragging;
    }

    private void HandleBeginZoom(TKTouch touch1, TKTouch touch2) {
        m_State = State.Zooming;
    }

    private void HandleZoom(TKTouch touch1, TKTouch touch2) {
    }

    public bool OnTouchesBegan(List<TKTouch> touches) {
        if (null == m_CameraController) {
            return false;
        }

        // One touch can start a pan and two touches enter the zoom state. Any other count is still
        // consumed by returning true.
        if (touches.Count == 1) {
            HandleSingleTouchDown(touches[0]);
        }
        else if (touches.Count == 2) {
            HandleBeginZoom(touches[0], touches[1]);
        }

        return true;
    }

    public bool OnTouchesMoved(List<TKTouch> touches) {
        if (null == m_CameraController) {
            return false;
        }

        if (touches.Count == 1) {
            HandleSingleTouchDrag(touches[0]);
        }
        else if (touches.Count == 2) {
            HandleZoom(touches[0], touches[1]);
        }

        return true;
    }

    public void OnTouchesEnded(List<TKTouch> touches) {
        if (null == m_CameraController) {
            return;
        }

        switch (m_State) {
            case State.Dragging: {
                // Only the first ended touch is looked at, and its id is removed whether or not it
                // was being tracked.
                var touch = touches[0];
                if (m_TouchIDSet.Contains(touch.fingerId)) {
                    var previousWorldPos = m_CameraController.ScreenToWorldPoint(touch.previousPosition);
                    var currentWorldPos = m_CameraController.ScreenToWorldPoint(touch.position);
                    var delta = currentWorldPos - previousWorldPos;
                    float adt = Mathf.Max(Time.deltaTime, 0.01f);
                }

                m_TouchIDSet.Remove(touch.fingerId);
                break;
            }
            case State.Zooming:
                m_TouchIDSet.Clear();
                break;
            default:
                m_TouchIDSet.Clear();
                break;
        }

        m_State = State.Default;
    }

    public void Update() {
    }

    public void LateUpdate() {
    }

    public void OnReset() {
    }
}
