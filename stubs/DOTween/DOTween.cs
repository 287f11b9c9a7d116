// Stand-in for the DOTween plug-in (not available here): tweens really move values over the
// engine's game time (scaled), with the chaining the game's scripts use. A hidden updater object
// advances them each frame; a tween whose target object is destroyed is dropped.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease
    {
        Unset,
        Linear,
        OutBack
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public abstract class Tween
    {
        public TweenCallback onComplete;
        public TweenCallback onStepComplete;

        internal UnityEngine.Object target;
        internal float duration;
        internal float delay;
        /// <summary>
        /// The default ease here is Linear, while DOTween's default ease type is OutQuad, so a
        /// tween without SetEase moves at an even pace in this stub.
        /// </summary>
        internal Ease ease = Ease.Linear;
        private float _elapsed;
        private bool _started;
        private bool _killed;

        internal abstract void Startup();
        internal abstract void Apply(float t);

        /// <summary>Stops the tween where it is (the game never asks to complete it).</summary>
        public void Kill(bool complete = false)
        {
            // The complete argument is ignored, so the tween always stops where it is and fires no
            // callbacks; DOTween's Kill(true) first sends the tween to its end and runs its
            // completion.
            _killed = true;
            DOTween.Remove(this);
        }

        /// <summary>Advances by a frame; true when the tween is over.</summary>
        internal bool Step(float dt)
        {
            if (_killed) return true;
            if (!ReferenceEquals(target, null) && target == null) return true;
            _elapsed += dt;
            if (_elapsed < delay) return false;
            if (!_started)
            {
                _started = true;
                Startup();
            }
            var t = duration <= 0 ? 1 : Math.Min(1, (_elapsed - delay) / duration);
            Apply(Eased(t));
            if (t < 1) return false;
            _killed = true;
            Complete();
            return true;
        }

        private void Complete()
        {
            onStepComplete?.Invoke();
            onComplete?.Invoke();
        }

        private float Eased(float t)
        {
            // Only OutBack is shaped, and every other ease, Unset included, runs as Linear; in
            // DOTween, Unset falls back to the default ease and each named ease has its own curve.
            if (ease != Ease.OutBack) return t;
            const float s = 1.70158f;
            t -= 1;
            return t * t * ((s + 1) * t + s) + 1;
        }
    }

    public abstract class Tweener : Tween
    {
    }

    public static class DOTween
    {
        private static Updater _updater;

        public static TweenerCore<int, int, NoOptions> To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            var start = 0;
            return Add(new TweenerCore<int, int, NoOptions>(null, duration, () => start = getter(),
                t => setter((int)Math.Round(start + (endValue - start) * t))));
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            if (_updater == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                _updater = go.AddComponent<Updater>();
            }
            _updater.tweens.Add(tween);
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            if (_updater != null) _updater.tweens.Remove(tween);
        }

        internal static int KillAll(UnityEngine.Object target)
        {
            if (_updater == null) return 0;
            var killed = _updater.tweens.FindAll(t => ReferenceEquals(t.target, target));
            killed.ForEach(t => t.Kill());
            return killed.Count;
        }

        internal class Updater : MonoBehaviour
        {
            internal readonly List<Tween> tweens = new List<Tween>();

            private void Update()
            {
                foreach (var tween in tweens.ToArray())
                {
                    bool over;
                    try
                    {
                        over = tween.Step(Time.deltaTime);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        over = true;
                    }
                    if (over) tweens.Remove(tween);
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        public static T OnStepComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStepComplete = action;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        private static TweenerCore<T1, T2, TO> Core<T1, T2, TO>(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
            where TO : struct =>
            DOTween.Add(new TweenerCore<T1, T2, TO>(target, duration, startup, apply));

        private static TweenerCore<T, T, TO> Lerp<T, TO>(UnityEngine.Object target, float duration, Func<T> get, Func<T, T, float, T> lerp, T end, Action<T> set)
            where TO : struct
        {
            var start = default(T);
            return Core<T, T, TO>(target, duration, () => start = get(), t => set(lerp(start, end, t)));
        }

        /// <summary>
        /// The snapping argument is ignored here and in the other shortcuts below; DOTween rounds
        /// the values to whole numbers when it is true.
        /// </summary>
        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Lerp<Vector3, VectorOptions>(target, duration, () => target.position, Vector3.LerpUnclamped, endValue, v => target.position = v);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var start = 0f;
            return Core<Vector3, Vector3, VectorOptions>(target, duration, () => start = target.position.y, t =>
            {
                var p = target.position;
                target.position = new Vector3(p.x, start + (endValue - start) * t, p.z);
            });
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, Vector3 endValue, float duration) =>
            Lerp<Vector3, VectorOptions>(target, duration, () => target.localScale, Vector3.LerpUnclamped, endValue, v => target.localScale = v);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScale(this Transform target, float endValue, float duration) =>
            target.DOScale(new Vector3(endValue, endValue, endValue), duration);

        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var start = Vector3.zero;
            // The rotate mode is ignored and the Euler angles are lerped one by one, so a turn
            // from 350 to 10 degrees goes back through 180; DOTween's Fast mode takes the shortest
            // way.
            return Core<Quaternion, Vector3, QuaternionOptions>(target, duration, () => start = target.rotation.eulerAngles,
                t => target.rotation = Quaternion.Euler(Vector3.LerpUnclamped(start, endValue, t)));
        }

        /// <summary>
        /// This sets the world rotation through DORotate, while DOTween's DOLocalRotate changes
        /// localRotation, which differs whenever the parent is rotated.
        /// </summary>
        public static TweenerCore<Quaternion, Vector3, QuaternionOptions> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) =>
            target.DORotate(endValue, duration, mode);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Lerp<Vector2, VectorOptions>(target, duration, () => target.sizeDelta, Vector2.LerpUnclamped, endValue, v => target.sizeDelta = v);

        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false) =>
            Lerp<Vector2, VectorOptions>(target, duration, () => target.anchoredPosition, Vector2.LerpUnclamped, endValue, v => target.anchoredPosition = v);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this Graphic target, float endValue, float duration) =>
            Fade(target, duration, () => target.color, c => target.color = c, endValue);

        public static TweenerCore<Color, Color, ColorOptions> DOFade(this SpriteRenderer target, float endValue, float duration) =>
            Fade(target, duration, () => target.color, c => target.color = c, endValue);

        private static TweenerCore<Color, Color, ColorOptions> Fade(UnityEngine.Object target, float duration, Func<Color> get, Action<Color> set, float endAlpha)
        {
            var start = 0f;
            return Core<Color, Color, ColorOptions>(target, duration, () => start = get().a, t =>
            {
                var c = get();
                set(new Color(c.r, c.g, c.b, start + (endAlpha - start) * t));
            });
        }

        public static TweenerCore<Color, Color, ColorOptions> DOColor(this Graphic target, Color endValue, float duration) =>
            Lerp<Color, ColorOptions>(target, duration, () => target.color, Color.LerpUnclamped, endValue, c => target.color = c);

        /// <summary>Stops every tween on this target where it is.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.KillAll(target);

        /// <summary>Types the text in, a share of its characters at a time.</summary>
        public static TweenerCore<string, string, StringOptions> DOText(this Text target, string endValue, float duration, bool richTextEnabled = true) =>
            Core<string, string, StringOptions>(target, duration, () => { },
                t => target.text = endValue.Substring(0, (int)Math.Round(endValue.Length * Math.Min(1, t))));
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private Action _startup;
        private Action<float> _apply;

        internal TweenerCore(UnityEngine.Object target, float duration, Action startup, Action<float> apply)
        {
            this.target = target;
            this.duration = duration;
            _startup = startup;
            _apply = apply;
        }

        internal override void Startup() => _startup();
        internal override void Apply(float t) => _apply(t);
    }
}

namespace DG.Tweening.Plugins.Options
{
    public struct NoOptions
    {
    }

    public struct VectorOptions
    {
    }

    public struct ColorOptions
    {
    }

    public struct QuaternionOptions
    {
    }

    public struct StringOptions
    {
    }
}
