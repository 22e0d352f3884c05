// Stand-in for DOTween (DG.Tweening): the chained settings and the DO* shortcuts on Unity components.
using System;
using DG.Tweening.Core;
using DG.Tweening.Plugins;
using DG.Tweening.Plugins.Options;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static partial class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeType = ease; return t; }
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween { t.easeType = ease; t.easeOvershoot = overshoot; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < 0 ? -1 : Math.Max(1, loops); return t; }
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween { t.loopType = loopType; return t.SetLoops(loops); }
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween => t.SetUpdate(UpdateType.Normal, isIndependentUpdate);
        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t.updateType = updateType;
            t.isIndependentUpdate = isIndependentUpdate;
            return t;
        }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
    }

    public static partial class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween
        {
            if (t.active && !t.complete) t.playing = true;
            return t;
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t.active) t.playing = false;
            return t;
        }
    }

    // Each shortcut tweens the real property through a getter and a setter and has the component as its target.
    public static partial class ShortcutExtensions
    {
        static TweenerCore<float, float, FloatOptions> F(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => DOTween.To(getter, setter, endValue, duration).SetTarget(target);

        static TweenerCore<Vector3, Vector3, VectorOptions> V(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => DOTween.Make<Vector3, VectorOptions>(getter, setter, endValue, duration, TweenPlugins.Lerp, TweenPlugins.Add).SetTarget(target);

        static TweenerCore<Color, Color, ColorOptions> C(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => DOTween.Make<Color, ColorOptions>(getter, setter, endValue, duration, TweenPlugins.Lerp, TweenPlugins.Add).SetTarget(target);

        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        // Transform
        public static TweenerCore<float, float, FloatOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration);

        /// <summary>
        /// The snapping argument is ignored by this shortcut and by every other shortcut here that
        /// takes it; in DOTween, true rounds the tweened values to whole numbers.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => V(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.localPosition.z, z => { var p = target.localPosition; p.z = z; target.localPosition = p; }, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration)
            => V(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration)
            => target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.rotation.eulerAngles, v => target.rotation = Quaternion.Euler(v), endValue, duration, mode);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
            => Rotate(target, () => target.localRotation.eulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration, mode);

        // Euler angles; Fast turns each axis the short way round.
        static TweenerCore<Vector3, Vector3, VectorOptions> Rotate(Transform target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, RotateMode mode)
        {
            var t = V(target, getter, setter, endValue, duration);
            t.afterStartup = () =>
            {
                // Modes other than Fast keep the end angles as given, so WorldAxisAdd and
                // LocalAxisAdd still end at those absolute angles here, whereas DOTween adds the
                // rotation to the current one.
                if (t.isRelative || mode != RotateMode.Fast) return;
                Vector3 s = t.startValue, e = t.endValue;
                t.endValue = s + new Vector3(Mathf.DeltaAngle(s.x, e.x), Mathf.DeltaAngle(s.y, e.y), Mathf.DeltaAngle(s.z, e.z));
            };
            return t;
        }

        // Local position swings along `punch` and settles back where it started.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1, bool snapping = false)
        {
            var t = target.DOLocalMove(Vector3.zero, duration);
            // The elasticity argument is ignored here; DOTween uses it to set how far the swing
            // goes back past the start.
            t.lerp = (s, e, k) => k >= 1f ? s : s + punch * ((1f - k) * (float)Math.Sin(k * Math.PI * (2 * vibrato + 1)));
            return t;
        }

        // Local position jitters within `strength` (a fixed pattern, no random draws) and ends where it started.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            var t = target.DOLocalMove(Vector3.zero, duration);
            // The randomness argument is ignored here, whereas DOTween uses it to vary the
            // direction of the shake.
            t.lerp = (s, e, k) =>
            {
                if (k >= 1f) return s;
                float a = k * vibrato * 2f * Mathf.PI, f = fadeOut ? 1f - k : 1f;
                return s + new Vector3(strength.x * Mathf.Sin(a), strength.y * Mathf.Sin(a * 1.3f), strength.z * Mathf.Sin(a * 0.7f)) * f;
            };
            return t;
        }

        // Blendable tweens add their change since the last update, so several can act on the same property.
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOBlendableMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 done = Vector3.zero;
            return V(target, () => done, v => { target.position += v - done; done = v; }, byValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOBlendableLocalMoveBy(this Transform target, Vector3 byValue, float duration, bool snapping = false)
        {
            Vector3 done = Vector3.zero;
            return V(target, () => done, v => { target.localPosition += v - done; done = v; }, byValue, duration);
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOBlendableScaleBy(this Transform target, Vector3 byValue, float duration)
        {
            Vector3 done = Vector3.zero;
            return V(target, () => done, v => { target.localScale += v - done; done = v; }, byValue, duration);
        }

        // RectTransform
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.sizeDelta, v => target.sizeDelta = v, endValue, duration).SetTarget(target);

        public static TweenerCore<float, float, FloatOptions> DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => F(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration);

        // Rigidbody2D: moves through MovePosition, like the physics module.
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOMove(this Rigidbody2D target, Vector2 endValue, float duration, bool snapping = false)
            => DOTween.To(() => target.position, target.MovePosition, endValue, duration).SetTarget(target);

        // Fades (alpha only) and colours
        public static TweenerCore<float, float, FloatOptions> DOFade(this CanvasGroup target, float endValue, float duration)
            => F(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this SpriteRenderer target, float endValue, float duration)
            => F(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this Graphic target, float endValue, float duration)
            => F(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this Material target, float endValue, float duration)
            => F(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static TweenerCore<float, float, FloatOptions> DOFade(this AudioSource target, float endValue, float duration)
            => F(target, () => target.volume, v => target.volume = v, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this SpriteRenderer target, Color endValue, float duration)
            => C(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration)
            => C(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOBlendableColor(this SpriteRenderer target, Color endValue, float duration)
            => Blend(target, () => target.color, c => target.color = c, endValue, duration);

        public static TweenerCore<Color, Color, ColorOptions> DOBlendableColor(this Graphic target, Color endValue, float duration)
            => Blend(target, () => target.color, c => target.color = c, endValue, duration);

        // Adds only its own change to the colour, so several blendable tweens can run on it together.
        static TweenerCore<Color, Color, ColorOptions> Blend(object target, Func<Color> get, Action<Color> set, Color endValue, float duration)
        {
            Color done = default;
            var t = C(target, () => done, c => { set(get() + (c - done)); done = c; }, endValue, duration);
            t.afterStartup = () => t.endValue = endValue - get();
            return t;
        }

        // TextMeshPro
        public static TweenerCore<string, string, StringOptions> DOText(this TMP_Text target, string endValue, float duration, bool richTextEnabled = true)
            => DOTween.Make<string, StringOptions>(() => target.text, s => target.text = s, endValue, duration, TweenPlugins.Lerp, TweenPlugins.Add).SetTarget(target);

        public static TweenerCore<float, float, FloatOptions> DOFontSize(this TMP_Text target, float endValue, float duration)
            => F(target, () => target.fontSize, s => target.fontSize = s, endValue, duration);

        public static TweenerCore<int, int, NoOptions> DOMaxVisibleCharacters(this TMP_Text target, int endValue, float duration)
            => DOTween.Make<int, NoOptions>(() => target.maxVisibleCharacters, n => target.maxVisibleCharacters = n, endValue, duration, TweenPlugins.Lerp, TweenPlugins.Add).SetTarget(target);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this TMP_Text target, float endValue, float duration)
            => V(target, () => target.transform.localScale, v => target.transform.localScale = v, new Vector3(endValue, endValue, endValue), duration);
    }
}
