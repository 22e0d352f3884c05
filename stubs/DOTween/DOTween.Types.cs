// Stand-in for DOTween (DG.Tweening): enums, delegates, option structs, value arithmetic and ease curves.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum LoopType { Restart, Yoyo, Incremental }
    public enum UpdateType { Normal, Late, Fixed, Manual }
    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd, LocalAxisAdd }
    public enum LogBehaviour { Default, Verbose, ErrorsOnly }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    // Ease families in enum order (Sine, Quad, Cubic, Quart, Quint, Expo, Circ, Elastic, Back, Bounce), each In/Out/InOut.
    internal static class EaseCurves
    {
        internal static float Evaluate(Ease ease, float t, float overshoot)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            // Unset eases linearly here, while DOTween treats an Unset ease as its default ease,
            // which is OutQuad unless the game changes it.
            if (ease <= Ease.Linear) return t;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            if (kind == 0) return In(family, t, overshoot);
            if (kind == 1) return 1f - In(family, 1f - t, overshoot);
            return t < 0.5f ? In(family, 2f * t, overshoot) / 2f : 1f - In(family, 2f - 2f * t, overshoot) / 2f;
        }

        static float In(int family, float t, float s)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: case 2: case 3: case 4: return (float)Math.Pow(t, family + 1);
                case 5: return (float)Math.Pow(2, 10 * t - 10);
                case 6: return 1f - (float)Math.Sqrt(1 - t * t);
                // The elastic curve here ignores the overshoot (amplitude) and has no period,
                // while DOTween's elastic eases shape the curve with both. DOTween's Ease also has
                // Flash, InFlash, OutFlash and InOutFlash, which this enum lacks.
                case 7: return -(float)(Math.Pow(2, 10 * t - 10) * Math.Sin((10 * t - 10.75) * 2 * Math.PI / 3));
                case 8: return t * t * ((s + 1) * t - s);
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1 / d) return n * t * t;
            if (t < 2 / d) return n * (t -= 1.5f / d) * t + 0.75f;
            if (t < 2.5f / d) return n * (t -= 2.25f / d) * t + 0.9375f;
            return n * (t -= 2.625f / d) * t + 0.984375f;
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    public partial struct NoOptions { }
    public partial struct FloatOptions { }
    public partial struct VectorOptions { }
    public partial struct ColorOptions { }
    public partial struct StringOptions { }
}

namespace DG.Tweening.Plugins
{
    // Unclamped interpolation (t past 1 gives the Incremental loops) and addition (relative tweens) per value type.
    public static partial class TweenPlugins
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * t;
        public static int Lerp(int a, int b, float t) => (int)Math.Round(a + (b - a) * (double)t);
        public static Vector2 Lerp(Vector2 a, Vector2 b, float t) => Vector2.LerpUnclamped(a, b, t);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => Vector3.LerpUnclamped(a, b, t);
        public static Color Lerp(Color a, Color b, float t) => Color.LerpUnclamped(a, b, t);

        // The end text typed over the start text.
        public static string Lerp(string a, string b, float t)
        {
            a ??= ""; b ??= "";
            int n = Math.Clamp((int)Math.Round(b.Length * (double)t), 0, b.Length);
            return b.Substring(0, n) + (n < b.Length && a.Length > n ? a.Substring(n) : "");
        }

        public static float Add(float a, float b) => a + b;
        public static int Add(int a, int b) => a + b;
        public static Vector2 Add(Vector2 a, Vector2 b) => a + b;
        public static Vector3 Add(Vector3 a, Vector3 b) => a + b;
        public static Color Add(Color a, Color b) => a + b;
        public static string Add(string a, string b) => a + b;
    }
}
