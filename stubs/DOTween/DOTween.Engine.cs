// Stand-in for DOTween (DG.Tweening): the DOTween entry points and the engine that advances tweens from the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening
{
    public partial interface IDOTweenInit
    {
        IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity);
    }

    public static partial class DOTween
    {
        sealed class Initializer : IDOTweenInit
        {
            /// <summary>
            /// Both capacities are ignored and the same initializer comes back, whereas DOTween
            /// sets its tweener and sequence capacities from them.
            /// </summary>
            public IDOTweenInit SetCapacity(int tweenersCapacity, int sequencesCapacity) => this;
        }

        static readonly Initializer initializer = new Initializer();

        /// <summary>
        /// All three arguments are ignored here, whereas DOTween applies them as its recycling,
        /// safe-mode and logging settings.
        /// </summary>
        public static IDOTweenInit Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) => initializer;

        public static Sequence Sequence()
        {
            var s = new Sequence();
            TweenManager.Add(s);
            return s;
        }

        public static TweenerCore<float, float, FloatOptions> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Make<float, FloatOptions>(getter, setter, endValue, duration, TweenPlugins.Lerp, TweenPlugins.Add);

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Make<Vector2, VectorOptions>(getter, setter, endValue, duration, TweenPlugins.Lerp, TweenPlugins.Add);

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            float v = startValue;
            return To(() => v, x => { v = x; setter(x); }, endValue, duration);
        }

        internal static TweenerCore<T, T, TOptions> Make<T, TOptions>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration,
            Func<T, T, float, T> lerp, Func<T, T, T> add) where TOptions : struct
        {
            var t = new TweenerCore<T, T, TOptions> { getter = getter, setter = setter, endValue = endValue, lerp = lerp, add = add };
            t.duration = Math.Max(0f, duration);
            TweenManager.Add(t);
            return t;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            if (targetOrId == null) return 0;
            int n = 0;
            foreach (var t in TweenManager.Snapshot())
                if (t.active && (ReferenceEquals(t.target, targetOrId) || targetOrId.Equals(t.id)))
                {
                    t.Kill(complete);
                    n++;
                }
            return n;
        }

        public static int KillAll(bool complete = false)
        {
            var all = TweenManager.Snapshot();
            foreach (var t in all) t.Kill(complete);
            return all.Length;
        }
    }

    // The tweens that are not nested in a sequence; Normal ones advance after Update, Late after LateUpdate, Fixed each fixed step.
    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.AfterUpdate += () => Update(UpdateType.Normal);
                EngineLoop.AfterLateUpdate += () => Update(UpdateType.Late);
                EngineLoop.FixedStep += () => Update(UpdateType.Fixed);
            }
            tweens.Add(t);
        }

        internal static void Remove(Tween t) => tweens.Remove(t);
        internal static Tween[] Snapshot() => tweens.ToArray();

        static void Update(UpdateType type)
        {
            if (tweens.Count == 0) return;
            foreach (var t in Snapshot())
            {
                if (!t.active || !t.playing || t.updateType != type) continue;
                if (t.target is UnityEngine.Object o && o == null)
                {
                    t.Kill();
                    continue;
                }
                float dt = type == UpdateType.Fixed ? Time.fixedDeltaTime : t.isIndependentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                try { t.Advance(dt); }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogWarning("DOTween: a tween failed and was killed: " + e);
                    t.Kill();
                }
            }
        }
    }
}
