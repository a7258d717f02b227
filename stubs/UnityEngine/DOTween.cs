// Stand-in for DOTween's core, the tween engine used with the Unity engine: tweens move their value as
// StandIn.Frame passes (scaled time, or unscaled with SetUpdate(true)), then complete and are killed.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using DG.Tweening.Plugins.Options;
using UnityEngine;

namespace DG.Tweening.Plugins.Options
{
    public struct VectorOptions { }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>Reads its start value when it first moves, then sets getter-to-end values along the ease.</summary>
    public class TweenerCore<T1, T2, TPlugOptions> : Tweener where TPlugOptions : struct
    {
        private readonly DOGetter<T1> _getter;
        private readonly DOSetter<T1> _setter;
        private readonly T2 _end;
        private readonly Func<T1, T2, float, T1> _lerp;
        private T1 _start;
        internal Func<T1, T1> snap;

        internal TweenerCore(DOGetter<T1> getter, DOSetter<T1> setter, T2 end, float duration, Func<T1, T2, float, T1> lerp)
        {
            _getter = getter;
            _setter = setter;
            _end = end;
            _lerp = lerp;
            this.duration = duration;
        }

        internal override void Begin() => _start = _getter();

        internal override void Apply(float position)
        {
            T1 v = _lerp(_start, _end, position);
            _setter(snap != null ? snap(v) : v);
        }
    }
}

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        /// <summary>The eased position (0..1, Back overshoots) for a linear position 0..1.</summary>
        public static float Evaluate(Ease ease, float p)
        {
            // The Back eases use a fixed overshoot of 1.70158 here, and the arguments are the ease
            // and a 0..1 position, unlike DOTween's EaseManager.Evaluate, which takes time and
            // duration along with an overshoot (or amplitude) and a period.
            if (ease == Ease.Linear || ease == Ease.Unset) return p;
            int family = ((int)ease - 2) / 3, kind = ((int)ease - 2) % 3;
            Func<double, double> f = family switch
            {
                0 => x => 1 - Math.Cos(x * Math.PI / 2),
                1 => x => x * x,
                2 => x => x * x * x,
                3 => x => x * x * x * x,
                4 => x => x * x * x * x * x,
                5 => x => x <= 0 ? 0 : Math.Pow(2, 10 * (x - 1)),
                6 => x => 1 - Math.Sqrt(1 - x * x),
                _ => x => x * x * (2.70158 * x - 1.70158),
            };
            double r = kind == 0 ? f(p) : kind == 1 ? 1 - f(1 - p) : p < 0.5 ? f(2 * p) / 2 : 1 - f(2 - 2 * p) / 2;
            return (float)r;
        }
    }
}

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// This stub stops at OutBack and has no elastic eases, so InBack and OutBack get lower numbers
    /// here than in DOTween. In DOTween, InElastic, OutElastic and InOutElastic come before them,
    /// and InOutBack and the bounce and flash eases follow.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InBack, OutBack
    }

    public abstract class Tween
    {
        internal float duration, elapsed;
        internal Ease ease = Ease.OutQuad;
        internal bool unscaled, begun, completed, killed;
        internal object target;
        internal TweenCallback onComplete, onKill;

        internal virtual void Begin() { }
        internal abstract void Apply(float position);

        /// <summary>Moves to time t (up to the duration): sets the value, and calls OnComplete once at the end.</summary>
        internal void Goto(float t)
        {
            if (!begun) { begun = true; Begin(); }
            elapsed = Math.Min(t, duration);
            Apply(EaseManager.Evaluate(ease, duration > 0 ? elapsed / duration : 1f));
            if (elapsed >= duration && !completed)
            {
                completed = true;
                onComplete?.Invoke();
            }
        }

        internal void DoKill(bool complete)
        {
            if (killed) return;
            if (complete && !completed) Goto(duration);
            killed = true;
            DOTween.Active.Remove(this);
            onKill?.Invoke();
        }
    }

    public abstract class Tweener : Tween { }

    /// <summary>Plays its tweens and intervals one after another; its ease bends the whole timeline.</summary>
    public sealed class Sequence : Tween
    {
        private readonly List<(float start, Tween tween)> _items = new List<(float, Tween)>();

        internal Sequence() { ease = Ease.Linear; }

        internal void Add(Tween t, float length)
        {
            if (t != null)
            {
                DOTween.Active.Remove(t);
                _items.Add((duration, t));
            }
            duration += length;
        }

        internal override void Apply(float position)
        {
            float now = Math.Max(0f, Math.Min(duration, position * duration));
            foreach (var (start, tween) in _items)
                if (now >= start && !tween.completed) tween.Goto(now - start);
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tween> Active = new List<Tween>();

        public static TweenerCore<Vector2, Vector2, VectorOptions> To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Add(new TweenerCore<Vector2, Vector2, VectorOptions>(getter, setter, endValue, duration,
                (a, b, p) => new Vector2(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p)));

        public static Sequence Sequence() => Add(new Sequence());

        internal static T Add<T>(T t) where T : Tween
        {
            Active.Add(t);
            return t;
        }

        /// <summary>One frame: every live tween moves on by its delta time; a completed one is killed.</summary>
        internal static void Step()
        {
            foreach (var t in Active.ToArray())
            {
                if (t.killed) continue;
                try
                {
                    t.Goto(t.elapsed + (t.unscaled ? UnityEngine.Time.unscaledDeltaTime : UnityEngine.Time.deltaTime));
                    if (t.completed) t.DoKill(false);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    t.DoKill(false);
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween { t.unscaled = isIndependentUpdate; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetTarget<T>(this T t, object target) where T : Tween { t.target = target; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween { t.onKill = action; return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Add(t, t.duration); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.Add(null, interval); return s; }

        /// <summary>Snapping rounds the values to whole numbers.</summary>
        public static Tweener SetOptions(this TweenerCore<Vector2, Vector2, VectorOptions> t, bool snapping)
        {
            t.snap = snapping ? v => new Vector2((float)Math.Round(v.x), (float)Math.Round(v.y)) : (Func<Vector2, Vector2>)null;
            return t;
        }
    }

    public static class TweenExtensions
    {
        /// <summary>With complete, the tween first jumps to its end (calling OnComplete); then OnKill.</summary>
        public static void Kill(this Tween t, bool complete = false) => t.DoKill(complete);

        public static YieldInstruction WaitForCompletion(this Tween t) => new WaitWhile(() => !t.completed && !t.killed);
    }

    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            var mine = DOTween.Active.FindAll(t => ReferenceEquals(t.target, target));
            mine.ForEach(t => t.DoKill(complete));
            return mine.Count;
        }

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOScaleX(this Transform target, float endValue, float duration)
            => AxisX(target, () => target.localScale, v => target.localScale = v, endValue, duration);

        public static TweenerCore<Vector3, Vector3, VectorOptions> DOMoveX(this Transform target, float endValue, float duration, bool snapping = false)
        {
            var t = AxisX(target, () => target.position, v => target.position = v, endValue, duration);
            if (snapping) t.snap = v => new Vector3((float)Math.Round(v.x), v.y, v.z);
            return t;
        }

        // Moves x only: y and z are read fresh each time the value is set.
        private static TweenerCore<Vector3, Vector3, VectorOptions> AxisX(Transform target, DOGetter<Vector3> get, Action<Vector3> set, float endValue, float duration)
        {
            var t = new TweenerCore<Vector3, Vector3, VectorOptions>(get, v => { Vector3 now = get(); now.x = v.x; set(now); },
                new Vector3(endValue, 0f, 0f), duration, (a, b, p) => new Vector3(a.x + (b.x - a.x) * p, a.y, a.z));
            t.target = target;
            return DOTween.Add(t);
        }
    }
}
