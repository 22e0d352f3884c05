/*
 * Drives the world camera: it moves the camera to requested positions, shakes it, animates a
 * zoom-out to a minimap view and back, and maps screen points to the world. Initialize must run
 * before Move, ScreenToWorldPoint or GetClickedEnemy, because it caches the camera transform, the
 * z = 0 plane and the clickable layer mask. Initialize also subscribes to the game event stream.
 * The minimap zoom tweens the camera transform while ProCamera2D is switched off. It tracks
 * progress through the IsMinimapOpening, IsMinimapOpened and IsMinimapClosing flags in shared
 * system data. SetupDevEvents offers a second zoom path, driven by one tweened value inside
 * ProCamera2D's pre-move hook.
 */
using CatQuest.Events;
using Com.LuisPedroFonseca.ProCamera2D;
using DG.Tweening;
using System;
using UniRx;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

public class CameraController : MonoBehaviour
{
    #pragma warning disable 0649, 0169

    [SerializeField]
    private Camera m_Camera;
    /// <summary>
    /// World bounds of this box limit the camera's x and y in normal play;
    /// ConstrainMoveWithinBounds always checks against it.
    /// </summary>
    [SerializeField]
    private BoxCollider m_BoundsCollider;
    /// <summary>
    /// ConstrainPositionWithinBounds uses these bounds instead while the minimap is open.
    /// </summary>
    [SerializeField]
    private BoxCollider m_MinimapBounds;
    /// <summary>
    /// Default shake settings, used by Shake only when the level string matches none of light,
    /// medium or strong.
    /// </summary>
    [SerializeField]
    private float m_CameraShakeDuration = 0.6f;
    [SerializeField]
    private float m_CameraShakeStrength = 0.7f;
    [SerializeField]
    private int m_CameraShakeVibrato = 40;

    #pragma warning restore 0169, 0649

    /// <summary>
    /// The world XY plane at z = 0, which ScreenToWorldPoint intersects with screen rays.
    /// </summary>
    private Plane m_Plane;
    private Transform m_CameraTransform;
    private int clickableMask;
    /// <summary>
    /// Single-slot buffer reused by GetClickedEnemy so raycasts don't allocate; at most one hit is
    /// recorded.
    /// </summary>
    private RaycastHit[] hitInfo = new RaycastHit[1];

    private ScreenOverlay overlay;
    [SerializeField]
    private Texture2D overlay2;
	/// <summary>
	/// Falls back to Camera.main when no camera is assigned in the inspector.
	/// </summary>
	public Camera worldCamera => m_Camera != null ? m_Camera : Camera.main;

    public void Initialize()
    {
        m_CameraTransform = worldCamera.transform;
        m_Plane = new Plane();
        // Right, up and origin all lie at z = 0, so these three points define the XY plane.
        m_Plane.Set3Points(Vector3.right, Vector3.up, Vector3.zero);

        //ProCamera2D
        var stream = Game.gameStream;
        // Move events add ProCamera2D's overall offset to the target and keep the camera's current
        // z. For example, target (10, 5) with offset (0, 2) puts the camera at (10, 7) at its
        // existing depth. Both the transform and ProCamera2D are updated so they agree on the new
        // position.
        stream.EventsOfType<GBCameraEvent>()
            .Where(e => e.type == GBCameraEvent.EventType.Move)
            .Subscribe(e =>
            {
                Vector3 newPosition = e.info.position + new Vector3(ProCamera2D.Instance.OverallOffset.x, ProCamera2D.Instance.OverallOffset.y, 0);
                newPosition.z = this.m_CameraTransform.position.z;

                this.m_CameraTransform.position = newPosition;
                ProCamera2D.Instance.MoveCameraInstantlyToPosition(newPosition);
            });

        // Shake events pass their strength string to Shake, which picks a preset by name.
        stream.EventsOfType<GBCameraEvent>()
            .Where(e => e.type == GBCameraEvent.EventType.Shake)
            .Subscribe(e => this.Shake(e.info.strength));

        // An open request is ignored when the minimap is already open. ProCamera2D is switched off
        // for the duration, so only the tween moves the camera, which travels above the player to
        // z = zoomOutDistance.
        stream.EventsOfType<PlayerAction>()
            .Where(a => a.type == PlayerAction.ActionType.OPEN_MINIMAP)
            .Subscribe(a =>
            {
                if (Game.instance.gameData.system.IsMinimapOpened)
                {
                    return;
                }

                ProCamera2D.Instance.enabled = false;

                var newPosition = Game.instance.gameData.player.worldmap.position.Value;
                // Scales the y offset by how far the camera pulls back relative to the normal
                // depth of -3.5. For example, offset.y 1 with zoomOutDistance -14 adds 4.
                newPosition.y += Game.instance.staticGameData.values.visuals.zoomOutDistance * ProCamera2D.Instance.OverallOffset.y / -3.5f;

                newPosition.z = Game.instance.staticGameData.values.visuals.zoomOutDistance;
                this.m_CameraTransform
                    .DOLocalMove(newPosition, Game.instance.staticGameData.values.visuals.zoomOutDuration)
                    .SetEase(Ease.InOutCubic)
                    .OnStart(() => Game.instance.gameData.system.IsMinimapOpening = true)
                    .OnComplete(() =>
                    {
                        // The flags flip only when the tween finishes, then OPENED_MINIMAP is
                        // published and a one-shot CLOSE_MINIMAP listener is armed, so close
                        // requests sent during the zoom-out are not seen.
                        Game.instance.gameData.system.IsMinimapOpening = false;
                        Game.instance.gameData.system.IsMinimapOpened = true;
                        stream.Publish(new PlayerEvent() { type = PlayerEvent.EventType.OPENED_MINIMAP });

                        //Wait for a player action to close minimap
                        stream.EventsOfType<PlayerAction>()
                            .Where(a2 => a2.type == PlayerAction.ActionType.CLOSE_MINIMAP)
                            .Take(1)
                            .Subscribe(a2 =>
                            {
                                // Closing returns over the player at the normal depth -3.5 with
                                // the unscaled offset. ProCamera2D is snapped to that same point
                                // before it is re-enabled, so it resumes from where the tween
                                // ended.
                                var pos = Game.instance.gameData.player.worldmap.position.Value;
                                pos.y += ProCamera2D.Instance.OverallOffset.y;
                                pos.z = -3.5f;
                                this.m_CameraTransform
                                    .DOLocalMove(pos, Game.instance.staticGameData.values.visuals.zoomInDuration)
                                    .SetEase(Ease.InOutCubic)
                                    .OnStart(() => Game.instance.gameData.system.IsMinimapClosing = true)
                                    .OnComplete(() => 
                                    {
                                        ProCamera2D.Instance.MoveCameraInstantlyToPosition(pos);
                                        ProCamera2D.Instance.enabled = true;
                                        Game.instance.gameData.system.IsMinimapClosing = false;
                                        Game.instance.gameData.system.IsMinimapOpened = false;
                                        stream.Publish(new PlayerEvent() { type = PlayerEvent.EventType.CLOSED_MINIMAP });
                                    });
                            });

                    });
            });

        // A light shake plays when an attack resolves whose source is the player; attacks by any
        // other source are filtered out.
        stream.EventsOfType<CombatEvent>()
            .Where(e => e.type == CombatEvent.EventType.ATTACK_RESOLVED)
            .Where(e => e.source as Player == Game.instance.player)
            .Subscribe(e => this.Shake("light"));
        
        // Expects a ScreenOverlay on the same object, and replaces its texture with the serialized
        // overlay2.
        this.overlay = GetComponent<ScreenOverlay>();
        overlay.texture = overlay2;

        this.clickableMask = LayerMask.GetMask(GameObjectLayer.Clickable);
    }

    /// <summary>
    /// Clamps the camera's x and y into the current bounds, using the minimap bounds while the
    /// minimap is open, and leaves z alone. For example, y 12 with max.y 10 becomes 10. The
    /// transform is written only when a value changed, and the method returns early if Initialize
    /// has not run.
    /// </summary>
    private void ConstrainPositionWithinBounds()
    {
        if (null == m_CameraTransform)
        {
            return;
        }
        var p = m_CameraTransform.position;
        var bounds = Game.instance.gameData.system.IsMinimapOpened ? m_MinimapBounds.bounds : m_BoundsCollider.bounds;
        bool needsFix = false;

        if (p.y > bounds.max.y)
        {
            p.y = bounds.max.y;
            needsFix = true;
        }
        else if (p.y < bounds.min.y)
        {
            p.y = bounds.min.y;
            needsFix = true;
        }

        if (p.x > bounds.max.x)
        {
            p.x = bounds.max.x;
            needsFix = true;
        }
        else if (p.x < bounds.min.x)
        {
            p.x = bounds.min.x;
            needsFix = true;
        }

        if (needsFix)
        {
            m_CameraTransform.position = p;
        }
    }

    /// <summary>
    /// Rather than clamping, zeroes the components of delta that would push the camera further out
    /// once it is already past an edge; inside the bounds, delta passes through unchanged. The sign
    /// checks match Move, which applies -delta: for a camera above max.y, delta.y -1 would move it
    /// up by 1, so delta.y becomes 0.
    /// </summary>
    private Vector3 ConstrainMoveWithinBounds(Vector3 delta)
    {
        var p = m_CameraTransform.position;
        var bounds = m_BoundsCollider.bounds;

        if (p.y > bounds.max.y)
        {
            if (delta.y < 0)
                delta.y = 0;
        }
        else if (p.y < bounds.min.y && delta.y > 0)
        {
            delta.y = 0;
        }

        if (p.x > bounds.max.x)
        {
            if (delta.x < 0)
                delta.x = 0;
        }
        else if (p.x < bounds.min.x && delta.x > 0)
        {
            delta.x = 0;
        }

        return delta;
    }

    /// <summary>
    /// Moves the camera opposite to delta in x and y only, and returns the delta actually applied
    /// after the bounds check.
    /// </summary>
    public Vector3 Move(Vector3 delta)
    {
        delta = ConstrainMoveWithinBounds(delta);
        Vector3 offset;
        offset.x = -delta.x;
        offset.y = -delta.y;
        offset.z = 0;
        m_CameraTransform.position += offset;
        return delta;
    }

    /// <summary>
    /// Level strings other than light, medium and strong keep the serialized defaults, whose
    /// strength is the same on x and y.
    /// </summary>
    public void Shake(string level)
    {
        float length = m_CameraShakeDuration;
        Vector2 strength = new Vector2(m_CameraShakeStrength, m_CameraShakeStrength);
        int vibrato = m_CameraShakeVibrato;
        var cameraShake = Game.instance.staticGameData.values.cameraShake;

        switch (level)
        {
            case "light":
                length = cameraShake.light.duration;
                strength = cameraShake.light.strength;
                vibrato = cameraShake.light.vibrato;
                break;
            case "medium":
                length = cameraShake.medium.duration;
                strength = cameraShake.medium.strength;
                vibrato = cameraShake.medium.vibrato;
                break;
            case "strong":
                length = cameraShake.strong.duration;
                strength = cameraShake.strong.strength;
                vibrato = cameraShake.strong.vibrato;
                break;
        }

        ProCamera2DShake.Instance.Shake(length, strength, vibrato);
    }

    /// <summary>
    /// Returns where the screen ray meets the z = 0 plane, or Vector3.zero when Raycast reports no
    /// hit, such as a ray parallel to the plane.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector3 screenPoint)
    {
        Ray ray = worldCamera.ScreenPointToRay(screenPoint);
        float distance;
        if (m_Plane.Raycast(ray, out distance))
        {
            return ray.GetPoint(distance);
        }
        return new Vector3();
    }

    /// <summary>
    /// Casts up to 50 units against the Clickable layer only. Returns the Enemy found on the hit
    /// collider or its parents, or null when nothing is hit or no Enemy is found.
    /// </summary>
    public Enemy GetClickedEnemy(Vector3 screenPoint)
    {
        Ray ray = worldCamera.ScreenPointToRay(screenPoint);
        int hits = Physics.RaycastNonAlloc(ray, hitInfo, 50, this.clickableMask);
        if (hits > 0)
        {
            return hitInfo[0].collider
                    .GetComponentInParent<Enemy>();
        }
        return null;
    }

    /// <summary>
    /// A single value t, 0 at normal view and 1 zoomed out, is read by ProCamera2D's PreMoveUpdate
    /// hook, which interpolates camera z and the overall offset between the two states. The open
    /// and close actions just tween t, so ProCamera2D stays enabled throughout. The zoomed-out
    /// offset is computed once, from the camera config current at setup.
    /// </summary>
    public void SetupDevEvents() {
        float zoomedOutOffsetY = Game.instance.staticGameData.values.visuals.zoomOutDistance * Game.instance.gameData.system.currentCameraConfig.offset.y / -3.5f;
        float t = 0;
        ProCamera2D.Instance.PreMoveUpdate = (obj) =>
        {
            Vector3 camPos = m_CameraTransform.position;
            // For example, t = 0.5 with zoomOutDistance -14 gives z = -8.75.
            camPos.z = (1 - t) * -3.5f + t * Game.instance.staticGameData.values.visuals.zoomOutDistance;

            m_CameraTransform.position = camPos;

            ProCamera2D.Instance.OverallOffset = Vector2.Lerp(Game.instance.gameData.system.currentCameraConfig.offset,
                                                              new Vector2(0, zoomedOutOffsetY), t);
        };
        
        var stream = Game.gameStream;
        stream.EventsOfType<DevAction>()
            .Where(a => a.type == DevAction.ActionType.OPEN_MINIMAP)
            .Subscribe(a =>
            {
                if (Game.instance.gameData.system.IsMinimapOpened)
                {
                    return;
                }

                // Unlike the PlayerAction path, OPENED_MINIMAP is published as the zoom starts,
                // and the close listener is armed at once instead of after the tween.
                stream.Publish(new DevAction() { type = DevAction.ActionType.OPENED_MINIMAP });

                DOTween.To(() => t, f => t = f, 1, Game.instance.staticGameData.values.visuals.zoomOutDuration)
                        .SetEase(Ease.InOutCubic)
                        .OnStart(() => Game.instance.gameData.system.IsMinimapOpening = true)
                        .OnComplete(() =>
                        {
                            Game.instance.gameData.system.IsMinimapOpening = false;
                            Game.instance.gameData.system.IsMinimapOpened = true;
                        });

                stream.EventsOfType<DevAction>()
                .Where(a2 => a2.type == DevAction.ActionType.CLOSE_MINIMAP)
                .Take(1)
                .Subscribe(a2 =>
                {
                    DOTween.To(() => t, f => t = f, 0, Game.instance.staticGameData.values.visuals.zoomOutDuration)
                            .SetEase(Ease.InOutCubic)
                            .OnStart(() => Game.instance.gameData.system.IsMinimapClosing = true)
                            .OnComplete(() =>
                            {
                                Game.instance.gameData.system.IsMinimapClosing = false;
                                Game.instance.gameData.system.IsMinimapOpened = false;
                                stream.Publish(new DevAction() { type = DevAction.ActionType.CLOSED_MINIMAP });
                            });
                });
            });
    }
}
