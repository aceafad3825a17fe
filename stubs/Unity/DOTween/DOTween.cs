// Stand-in for DOTween (DG.Tweening): the DOTween entry points, tween settings and the shortcut extensions the game calls.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTween
    {
        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new ValueTweener<float>(null, getter, setter, endValue, duration, Lerp, (a, b) => a + b));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => TweenManager.Add(new ValueTweener<Vector2>(null, getter, setter, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b));

        public static Sequence Sequence() => TweenManager.Add(new Sequence());

        /// <summary>Sends every running tween to its end and calls its OnComplete.</summary>
        public static int CompleteAll()
        {
            var all = new System.Collections.Generic.List<Tween>(TweenManager.Active);
            // Complete also ends tweens set to loop forever here, whereas DOTween's Complete has
            // no effect on a tween with infinite loops, which keeps running there.
            foreach (var t in all) t.Complete();
            return all.Count;
        }

        internal static float Lerp(float a, float b, float t) => a + (b - a) * t;

        internal static Tweener Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => TweenManager.Add(new ValueTweener<float>(target, getter, setter, endValue, duration, Lerp, (a, b) => a + b));
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { if (t != null) t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { if (t != null) t.onComplete = action; return t; }
        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween { if (t != null && !t.started) t.loops = loops == 0 ? 1 : loops; return t; }
        /// <summary>The end value is added to the start value; on a Sequence every tween in it becomes relative.</summary>
        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { if (t != null && !t.started) t.isRelative = isRelative; return t; }
    }

    public static class TweenExtensions
    {
        /// <summary>Tweens play on their own from creation; this only returns the tween.</summary>
        public static T Play<T>(this T t) where T : Tween => t;
    }

    /// <summary>Shortcuts on Transform and Component (DOMove, DOLocalMove, DOScale, DOKill).</summary>
    public static class ShortcutExtensions
    {
        /// <summary>
        /// The snapping argument is ignored here and in the other Transform move shortcuts below,
        /// so positions keep their fractions, whereas DOTween rounds the tweened values to whole
        /// numbers when it is true, as DOAnchorPosX and DOAnchorPosY here do.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.position.x, x => { var p = target.position; p.x = x; target.position = p; }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration);

        public static Tweener DOMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.position.z, z => { var p = target.position; p.z = z; target.position = p; }, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.localPosition.x, x => { var p = target.localPosition; p.x = x; target.localPosition = p; }, endValue, duration);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => TweenManager.Add(new ValueTweener<Vector3>(target, () => target.localScale, v => target.localScale = v, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b));

        public static Tweener DOScale(this Transform target, float endValue, float duration)
            => DOScale(target, new Vector3(endValue, endValue, endValue), duration);

        public static Tweener DOScaleX(this Transform target, float endValue, float duration)
            => DOTween.Float(target, () => target.localScale.x, x => { var s = target.localScale; s.x = x; target.localScale = s; }, endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
            => DOTween.Float(target, () => target.localScale.y, y => { var s = target.localScale; s.y = y; target.localScale = s; }, endValue, duration);

        /// <summary>Kills (or completes, calling OnComplete) the running tweens started on this target; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            int n = 0;
            foreach (var t in new System.Collections.Generic.List<Tween>(TweenManager.Active))
            {
                if (!ReferenceEquals(t.target, target)) continue;
                t.Kill(complete);
                n++;
            }
            return n;
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
            => DOTween.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
            => TweenManager.Add(new ValueTweener<Color>(target, () => target.color, c => target.color = c, endValue, duration, Color.LerpUnclamped, (a, b) => a + b));
    }

    /// <summary>Shortcuts on Unity UI (Graphic/Image/Text alpha, CanvasGroup alpha, RectTransform anchored position).</summary>
    public static class DOTweenModuleUI
    {
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
            => DOTween.Float(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => DOTween.Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.anchoredPosition.x, x => { var p = target.anchoredPosition; p.x = Snap(x, snapping); target.anchoredPosition = p; }, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
            => DOTween.Float(target, () => target.anchoredPosition.y, y => { var p = target.anchoredPosition; p.y = Snap(y, snapping); target.anchoredPosition = p; }, endValue, duration);

        static float Snap(float v, bool snapping) => snapping ? (float)Math.Round(v) : v;
    }
}
