/*
 * Static geometry helpers for skill gestures, usable without an instance: a circle test on squared
 * distances, and a four-way direction from a centre to a touch.
 */
using Prime31.TouchKit;
using UnityEngine;

// Base of SkillUITouchRecognizer: where a touch lies around the player, and the direction it slid to.
public abstract class SkillUIGestureRecognizer : TKAbstractGestureRecognizer
{
    public enum SlideDirections { None, Up, Right, Down, Left }

    public static bool IsInsideCircle(Vector2 point, Vector2 center, float radius)
    {
        // Squared lengths spare a square root; a point exactly on the rim counts as inside, so
        // IsOutsideCircle is false there.
        return (point - center).sqrMagnitude <= radius * radius;
    }

    public static bool IsOutsideCircle(Vector2 point, Vector2 center, float radius)
    {
        return !IsInsideCircle(point, center, radius);
    }

    public static SlideDirections GetSlideDirection(Vector2 center, Vector2 touchPos)
    {
        Vector2 delta = touchPos - center;
        if (delta == Vector2.zero) return SlideDirections.None;
        // The larger axis wins; on a tie the vertical test decides, so (5,5) gives Up and (-5,-5)
        // gives Down.
        if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) {
            return delta.x > 0 ? SlideDirections.Right : SlideDirections.Left;
        }
        return delta.y > 0 ? SlideDirections.Up : SlideDirections.Down;
    }
}
