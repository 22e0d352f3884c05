/*
 * Approximates a circle with 16 Debug.DrawLine segments.
 */
using UnityEngine;

namespace GardaroUtils
{
    public static class DebugExtension
    {
        // Draws a circle of debug lines around position, in the plane facing up.
        public static void DebugCircle(Vector3 position, Vector3 up, Color color, float radius, float duration, bool depthTest)
        {
            Vector3 normal = up.normalized;
            // Crossing with right would give almost nothing when up lies near x, so up is used
            // there instead. Right then has length radius, and so does forward.
            Vector3 right = Vector3.Cross(normal, Mathf.Abs(normal.x) < 0.9f ? Vector3.right : Vector3.up).normalized * radius;
            Vector3 forward = Vector3.Cross(normal, right);
            Vector3 last = position + right;
            // Sixteen steps of π/8 end at 2π, which closes the loop at position + right.
            for (int i = 1; i <= 16; i++) {
                float angle = i * Mathf.PI / 8f;
                Vector3 next = position + right * Mathf.Cos(angle) + forward * Mathf.Sin(angle);
                Debug.DrawLine(last, next, color, duration, depthTest);
                last = next;
            }
        }
    }
}
