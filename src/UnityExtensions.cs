/*
 * Each method reads the colour or local position, changes only its alpha or z, and assigns the
 * whole value back, since editing the returned struct copy alone would change nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public static class UnityExtensions
{
    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        var color = renderer.color;
        color.a = alpha;
        renderer.color = color;
    }

    public static void SetAlpha(this Graphic graphic, float alpha)
    {
        var color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }

    public static float GetAlpha(this Graphic graphic)
    {
        return graphic.color.a;
    }

    public static void SetLocalZ(this Transform transform, float z)
    {
        var position = transform.localPosition;
        position.z = z;
        transform.localPosition = position;
    }
}
