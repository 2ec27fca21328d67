// Stand-in for DOTween (DG.Tweening): the chained settings (SetDelay, SetLoops, OnComplete...) and Kill/IsActive.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        // Waits this long before the first start; inside a sequence the wait takes room on its timeline.
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        // -1 loops for ever (a tween inside a sequence loops once then).
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            return t;
        }

        public static T SetRelative<T>(this T t) where T : Tween
        {
            t.relative = true;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Stops the tween (and a sequence's tweens) with no further callbacks.
        public static void Kill(this Tween t)
        {
            t?.DoKill();
        }

        // False once killed or completed.
        public static bool IsActive(this Tween t)
        {
            return t != null && t.alive;
        }
    }
}
