// Stand-in for DOTween (DG.Tweening): the DOTween and DOVirtual entry points, delegates and enums; the engine's frame loop plays the tweens.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);
    public delegate void TweenCallback();

    public enum LoopType { Restart, Yoyo }

    // Accepted and ignored: every tween plays linearly.
    public enum Ease { Linear }

    public static class DOTween
    {
        // Tweens playing on their own (not inside a sequence), in creation order.
        internal static readonly List<Tween> active = new List<Tween>();

        public static void SetTweensCapacity(int tweenersCapacity, int sequencesCapacity)
        {
        }

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return Float(getter, setter, endValue, duration, null);
        }

        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, null, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
        }

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return Make(getter, setter, endValue, duration, null, Vector2.LerpUnclamped, (a, b) => a + b);
        }

        // Tweens a virtual value from startValue to endValue, handing each step to the setter.
        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return Float(() => startValue, setter, endValue, duration, null);
        }

        internal static Tweener Float(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, UnityEngine.Object target)
        {
            return Make(getter, setter, endValue, duration, target, (a, b, t) => a + (b - a) * t, (a, b) => a + b);
        }

        internal static Tweener Vector(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration, UnityEngine.Object target)
        {
            return Make(getter, setter, endValue, duration, target, Vector3.LerpUnclamped, (a, b) => a + b);
        }

        // The start value is read when the tween starts; SetRelative makes the end value an offset from it.
        private static Tweener Make<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, UnityEngine.Object target,
            Func<T, T, float, T> lerp, Func<T, T, T> add)
        {
            return new Tweener(duration, target, relative =>
            {
                T from = getter();
                T to = relative ? add(from, endValue) : endValue;
                return t => setter(lerp(from, to, t));
            });
        }

        // One frame, called by the engine after the coroutines. Tweens made during it start on the next one.
        internal static void Tick(float deltaTime)
        {
            foreach (Tween tween in active.ToArray())
            {
                if (tween.alive && !tween.nested)
                {
                    try
                    {
                        tween.Advance(deltaTime);
                    }
                    catch (Exception e)
                    {
                        // Safe mode: a getter or setter that throws kills its tween; the error is logged.
                        tween.DoKill();
                        Engine.Log(e);
                    }
                }
            }
            active.RemoveAll(t => !t.alive);
        }

        // Safe mode: an exception in a callback is logged and the tween goes on.
        internal static void Call(TweenCallback callback)
        {
            try
            {
                callback?.Invoke();
            }
            catch (Exception e)
            {
                Engine.Log(e);
            }
        }

        // Kills every tween without callbacks (between tests).
        internal static void ResetAll()
        {
            foreach (Tween tween in active)
            {
                tween.DoKill();
            }
            active.Clear();
        }
    }

    public static class DOVirtual
    {
        // A tween that does nothing but call back after the delay (timeScale is always 1).
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return DOTween.Sequence().InsertCallback(delay, callback);
        }
    }
}
