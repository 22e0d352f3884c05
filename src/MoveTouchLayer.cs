/*
 * Tracks one primary finger for player input and times how long it is held. OnTouchesBegan claims
 * the first finger, raises the shared IsTouchDown flag and restarts elapsed. Update adds frame
 * time while the touch is down. If that finger ends before touchAttackMoveDelay, a UI_TAP action
 * is published. Any end event clears the began flag and IsTouchDown, and OnReset also clears
 * IsTouchDown.
 */
using System.Collections.Generic;
using Prime31.TouchKit;
using UnityEngine;

public class MoveTouchLayer : ITouchLayer {
    private CameraController m_CameraController;

    private TKTouch m_CurrentTouch;
    private Plane m_Plane;
    private Player m_Player;
    private bool touchBegan;

    public MoveTouchLayer(CameraController cameraController, Player player) {
        m_CameraController = cameraController;

        m_Plane = new Plane();
        m_Plane.SetNormalAndPosition(Vector3.up, Vector3.zero);
        m_Player = player;
    }

    public bool handlesCancelledTouchMove => false;

    public bool OnTouchesBegan(List<TKTouch> touches) {
        // With no touches the method returns false and changes nothing.
        if (0 >= touches.Count) {
            return false;
        }

        var touch = touches[0];
        // While a finger is already tracked, new touches are consumed without replacing it.
        if (m_CurrentTouch != null) {
            return true;
        }

        m_CurrentTouch = touch;
        Game.instance.gameData.system.IsTouchDown = true;
        touchBegan = true;
        // The timer restarts on every new primary touch, so the tap test measures only this press.
        elapsed = 0;
        return true;
    }

    private void HandleTouchMove(TKTouch touch) {
        if (null == m_CameraController) {
            return;
        }

        var touchPos = m_CameraController.ScreenToWorldPoint(touch.position);
        if (touchTarget && elapsed >= Game.instance.staticGameData.values.config.touchAttackMoveDelay) {
            m_Player.ShowMoveMarker(true, false);
            m_Player.MoveTowards(touchPos, true, true);
        }

        if (!touchTarget) {
            m_Player.ShowMoveMarker(true, false);
            m_Player.MoveTowards(touchPos, true, true);
        }
    }

    public bool OnTouchesMoved(List<TKTouch> touches) {
        if (0 >= touches.Count) {
            return false;
        }

        var touch = touches[0];
        if (m_CurrentTouch != null) {
            if (touch.fingerId == m_CurrentTouch.fingerId) {
            }
        }

        return true;
    }

    public void OnTouchesEnded(List<TKTouch> touches) {
        if (0 >= touches.Count) {
            return;
        }

        var touch = touches[0];
        if (m_CurrentTouch != null) {
            if (touch.fingerId == m_CurrentTouch.fingerId) {
                m_CurrentTouch = null;

                // For example, with a delay of 0.2 seconds, a finger lifted after 0.15 seconds
                // counts as a tap, and one lifted after 0.3 seconds does not.
                if (touchBegan && elapsed < Game.instance.staticGameData.values.config.touchAttackMoveDelay) {
                    Game.gameStream.Publish(new PlayerAction {
                        type = PlayerAction.ActionType.UI_TAP,
                    });
                }
            }
        }

        // Runs for any end event, including one for an untracked finger. m_CurrentTouch is cleared
        // only for the tracked finger.
        touchTarget = false;
        touchBegan = false;
        Game.instance.gameData.system.IsTouchDown = false;
        return;
    }

    public void Update() {
        if (touchBegan) {
            // Uses scaled frame time, and only grows between began and ended.
            elapsed += Time.deltaTime;
        }
    }

    public void LateUpdate() { }

    public void OnReset() {
        Game.instance.gameData.system.IsTouchDown = false;
    }

    [SerializeField]
    private float elapsed;

    private bool touchTarget;
}
