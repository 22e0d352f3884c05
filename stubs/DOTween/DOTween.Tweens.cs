// Stand-in for DOTween (DG.Tweening): tweens, tweeners and sequences, their timing, loops and callbacks.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;

namespace DG.Tweening
{
    public abstract partial class Tween
    {
        internal const float Eps = 1e-5f;

        public object id;
        public object target;
        public TweenCallback onStart, onUpdate, onComplete, onKill;

        internal float delay, duration, delayElapsed, elapsed, easeOvershoot = 1.70158f;
        internal int loops = 1, completedLoops;
        internal LoopType loopType;
        internal Ease easeType = Ease.OutQuad;
        internal UpdateType updateType;
        internal bool isIndependentUpdate, isRelative;
        internal bool active = true, playing = true, started, complete;
        internal Sequence parent;

        // Captures the start value (tweeners); runs once, after the delay.
        internal virtual void Startup() { }

        // Shows the state at fraction t (0..1) of loop number `loop`.
        internal abstract void Render(float t, int loop);

        // One update of a tween that is not nested: the delay, the start (once), then the timeline.
        internal void Advance(float dt)
        {
            if (delayElapsed < delay - Eps)
            {
                delayElapsed += dt;
                if (delayElapsed < delay - Eps) return;
                dt = Math.Max(0f, delayElapsed - delay);
            }
            if (!started)
            {
                Start();
                if (!active) return;
            }
            Goto(elapsed + dt);
        }

        internal void Start()
        {
            started = true;
            Startup();
            Fire(onStart);
        }

        // Moves to `time` seconds after the start (delay excluded); with callbacks, also completes and auto-kills.
        internal void Goto(float time, bool callbacks = true)
        {
            if (!active || (complete && callbacks)) return;
            elapsed = time;
            int done = duration > 0f ? (int)Math.Min(int.MaxValue - 1, (time + Eps) / duration) : (loops == -1 ? 0 : loops);
            bool finished = loops != -1 && done >= loops;
            if (finished) Render(1f, loops - 1);
            else Render(duration > 0f ? Math.Max(0f, time / duration - done) : 1f, done);
            if (!callbacks) return;
            Fire(onUpdate);
            if (done > completedLoops) completedLoops = finished ? loops : done;
            if (!finished || !active) return;
            complete = true;
            playing = false;
            Fire(onComplete);
            if (parent == null) Kill();
        }

        internal static void Fire(TweenCallback callback)
        {
            if (callback == null) return;
            try { callback(); }
            catch (Exception e) { UnityEngine.Debug.LogWarning("DOTween: a tween callback threw, the tween goes on: " + e); }
        }

        public void Kill(bool complete = false)
        {
            if (!active || parent != null) return;
            if (complete)
            {
                Complete();
                if (!active) return;
            }
            active = false;
            playing = false;
            TweenManager.Remove(this);
            OnKilled();
            Fire(onKill);
        }

        internal virtual void OnKilled() { }

        // Jumps to the end and calls OnComplete; infinite loops have no end, so nothing happens.
        public void Complete()
        {
            if (!active || complete || loops == -1 || parent != null) return;
            if (!started)
            {
                delayElapsed = delay;
                Start();
                if (!active) return;
            }
            Goto(duration * loops);
        }

        // withCallbacks: a sequence's own callbacks fire on the way to its end (here they always do).
        public void Complete(bool withCallbacks) => Complete();

        public bool IsActive() => active;
        public bool IsPlaying() => active && playing;

        public float ElapsedPercentage()
        {
            if (duration <= 0f) return complete ? 1f : 0f;
            if (loops != -1) return Math.Min(1f, elapsed / (duration * loops));
            return Math.Min(1f, (complete ? duration : Math.Max(0f, elapsed - completedLoops * duration)) / duration);
        }
    }

    public abstract partial class Tweener : Tween
    {
        internal override void Render(float t, int loop)
        {
            bool back = loopType == LoopType.Yoyo && (loop & 1) == 1;
            float eased = EaseCurves.Evaluate(easeType, back ? 1f - t : t, easeOvershoot);
            Apply(eased + (loopType == LoopType.Incremental ? loop : 0));
        }

        internal abstract void Apply(float eased);
    }

    public sealed partial class Sequence : Tween
    {
        sealed class Item
        {
            public float time;
            public Tween tween;
            public TweenCallback callback;
            public bool fired;
        }

        readonly List<Item> items = new List<Item>();
        float lastInsert;
        internal int renderedLoop;

        internal Sequence() { easeType = Ease.Linear; }

        bool Nestable(Tween t) => t != null && t.active && t.parent == null && t != this && active;

        public Sequence Append(Tween t) => Insert(duration, t);
        public Sequence Join(Tween t) => Insert(lastInsert, t);

        Sequence Insert(float atPosition, Tween t)
        {
            if (!Nestable(t)) return this;
            TweenManager.Remove(t);
            t.parent = this;
            if (t.loops == -1) t.loops = 1;
            items.Add(new Item { time = atPosition, tween = t });
            lastInsert = atPosition;
            duration = Math.Max(duration, atPosition + t.delay + t.duration * t.loops);
            return this;
        }

        public Sequence AppendInterval(float interval) { duration += interval; return this; }
        public Sequence AppendCallback(TweenCallback callback) { items.Add(new Item { time = duration, callback = callback }); return this; }

        // Children are shown in order of insertion; a callback fires once per loop when the position reaches it.
        internal override void Render(float t, int loop)
        {
            bool back = loopType == LoopType.Yoyo && (loop & 1) == 1;
            float pos = EaseCurves.Evaluate(easeType, back ? 1f - t : t, easeOvershoot) * duration;
            if (loop != renderedLoop)
            {
                renderedLoop = loop;
                for (int k = items.Count - 1; k >= 0; k--)
                {
                    items[k].fired = false;
                    var c = items[k].tween;
                    if (c == null || !c.started) continue;
                    if (!back) c.Goto(0f, false);
                    c.complete = back;
                    c.completedLoops = back ? c.loops : 0;
                }
            }
            int count = items.Count;
            for (int k = 0; k < count && active; k++)
            {
                var i = items[back ? count - 1 - k : k];
                if (i.tween == null)
                {
                    if (!back && !i.fired && pos >= i.time - Eps)
                    {
                        i.fired = true;
                        Fire(i.callback);
                    }
                    continue;
                }
                var c = i.tween;
                float local = pos - i.time - c.delay;
                if (back)
                {
                    if (c.started) c.Goto(Math.Clamp(local, 0f, c.duration * c.loops), false);
                    continue;
                }
                if (local < -Eps) continue;
                if (!c.started) c.Start();
                c.Goto(Math.Min(Math.Max(local, 0f), c.duration * c.loops));
            }
        }

        internal override void OnKilled()
        {
            foreach (var i in items)
                if (i.tween != null)
                {
                    i.tween.active = false;
                    i.tween.playing = false;
                }
        }
    }
}

namespace DG.Tweening.Core
{
    public sealed partial class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        public T2 startValue, endValue;
        public DOGetter<T1> getter;
        public DOSetter<T1> setter;
        internal Func<T2, T2, float, T2> lerp;
        internal Func<T2, T2, T2> add;
        internal Action afterStartup;

        internal override void Startup()
        {
            startValue = (T2)(object)getter();
            if (isRelative && add != null) endValue = add(startValue, endValue);
            afterStartup?.Invoke();
        }

        internal override void Apply(float eased) => setter((T1)(object)lerp(startValue, endValue, eased));
    }
}
