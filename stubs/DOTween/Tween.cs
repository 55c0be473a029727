// Stand-in for DOTween (Demigiant): a small tween engine advanced by EngineHost.FrameUpdate (scaled time, or
// unscaled after SetUpdate(true)): Tween/Tweener, eases, loops, delay, relative, From, callbacks, Kill/Complete
// and WaitForCompletion. Tweens start on the next frame update; a tween whose target was destroyed stops.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>
    /// Only these four eases exist in this stub, while DOTween defines many more.
    /// </summary>
    public enum Ease { Linear, OutQuad, InQuart, InFlash }

    public enum LoopType { Restart, Yoyo, Incremental }

    public enum RotateMode { Fast, FastBeyond360, WorldAxisAdd }

    public enum ScrambleMode { None, Custom }

    public struct Color2
    {
        public Color ca;
        public Color cb;

        public Color2(Color ca, Color cb)
        {
            this.ca = ca;
            this.cb = cb;
        }
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration, delay, waited, elapsed;
        internal int loops = 1, loopsDone;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal bool relative, unscaled, started, active = true;
        internal TweenCallback onStart, onComplete;

        internal abstract void Startup();
        internal abstract void Apply(float position);
        internal abstract void MakeFrom();

        internal void Advance(float dt)
        {
            if (target is UnityEngine.Object o && o == null)
            {
                active = false;
                return;
            }
            if (!started)
            {
                waited += dt;
                if (waited < delay)
                {
                    return;
                }
                dt = waited - delay;
                Begin();
                if (!active)
                {
                    return;
                }
            }
            elapsed += dt;
            while (duration > 0f && elapsed >= duration && (loops < 0 || loopsDone < loops - 1))
            {
                elapsed -= duration;
                loopsDone++;
            }
            if (loops >= 0 && elapsed >= duration)
            {
                Finish();
                return;
            }
            Apply(Position(duration > 0f ? elapsed / duration : 1f));
        }

        void Begin()
        {
            started = true;
            Startup();
            onStart?.Invoke();
        }

        // Where the value stands, in units of the tween's change: 0 = start, 1 = end, k + x on Incremental loop k.
        float Position(float t)
        {
            switch (loopType)
            {
                case LoopType.Yoyo:
                    return Evaluate(ease, loopsDone % 2 == 1 ? 1f - t : t);
                case LoopType.Incremental:
                    return loopsDone + Evaluate(ease, t);
                default:
                    return Evaluate(ease, t);
            }
        }

        void Finish()
        {
            loopsDone = Math.Max(loops, 1) - 1;
            Apply(Position(1f));
            active = false;
            onComplete?.Invoke();
        }

        // Jumps to the end and fires OnComplete; tweens with infinite loops are left as they are (as DOTween does).
        internal bool Complete()
        {
            if (!active || loops < 0)
            {
                return false;
            }
            if (!started)
            {
                Begin();
                if (!active)
                {
                    return false;
                }
            }
            Finish();
            return true;
        }

        internal void Kill(bool complete)
        {
            if (complete)
            {
                Complete();
            }
            active = false;
        }

        static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear:
                    return t;
                case Ease.InQuart:
                    return t * t * t * t;
                case Ease.InFlash:
                    // One flash out to the end and back in the first half, then an accelerating rise to the end.
                    return t < 0.5f ? (float)Math.Sin(2.0 * Math.PI * t) : (2f * t - 1f) * (2f * t - 1f);
                default:
                    return t * (2f - t);
            }
        }
    }

    public abstract class Tweener : Tween
    {
    }

    // A tween of one value of type T through a getter and a setter.
    internal sealed class TweenerCore<T> : Tweener
    {
        readonly Func<T> get;
        readonly Action<T> set;
        readonly Func<T, T, float, T> lerp;
        readonly T endArg;
        internal Func<T, T, bool, T> toEnd;  // (start, end argument, relative) -> end value
        T start, end;
        bool fromSet;

        internal TweenerCore(object target, Func<T> get, Action<T> set, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, bool, T> toEnd)
        {
            this.target = target;
            this.get = get;
            this.set = set;
            this.endArg = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.toEnd = toEnd;
            TweenManager.Add(this);
        }

        internal override void Startup()
        {
            if (fromSet)
            {
                return;
            }
            start = get();
            end = toEnd != null ? toEnd(start, endArg, relative) : endArg;
        }

        internal override void Apply(float position)
        {
            set(lerp(start, end, position));
        }

        internal override void MakeFrom()
        {
            if (started)
            {
                return;
            }
            end = get();
            start = toEnd != null && relative ? toEnd(end, endArg, true) : endArg;
            fromSet = true;
            set(start);
        }
    }

    internal static class TweenManager
    {
        static readonly List<Tween> tweens = new List<Tween>();
        static bool hooked;
        /// <summary>
        /// Seeded with 1 and reseeded on each host reset, so shakes repeat from run to run, whereas
        /// DOTween draws its shake offsets from Unity's random generator.
        /// </summary>
        internal static System.Random random = new System.Random(1);

        internal static void Add(Tween t)
        {
            if (!hooked)
            {
                hooked = true;
                EngineHost.FrameUpdate += Update;
                EngineHost.OnReset += () =>
                {
                    tweens.Clear();
                    random = new System.Random(1);
                };
            }
            tweens.Add(t);
        }

        static void Update(float deltaTime, float unscaledDeltaTime)
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active)
                {
                    // Like DOTween's safe mode: a failing tween or callback is logged and killed, the others go on.
                    try
                    {
                        t.Advance(t.unscaled ? unscaledDeltaTime : deltaTime);
                    }
                    catch (Exception e)
                    {
                        t.active = false;
                        Debug.LogException(e);
                    }
                }
            }
            tweens.RemoveAll(t => !t.active);
        }

        internal static int ForTarget(object target, Func<Tween, bool> action)
        {
            int count = 0;
            foreach (Tween t in tweens.ToArray())
            {
                if (t.active && ReferenceEquals(t.target, target) && action(t))
                {
                    count++;
                }
            }
            return count;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween
        {
            t.relative = isRelative;
            return t;
        }

        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            t.unscaled = isIndependentUpdate;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }

        // The target jumps to the given value at once and the tween goes back to where it was.
        public static T From<T>(this T t) where T : Tweener
        {
            t.MakeFrom();
            return t;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            t.Kill(complete);
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.active;
        }

        // Keeps a coroutine waiting until the tween completes or is killed.
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            return new WaitWhile(() => t.active);
        }
    }
}
