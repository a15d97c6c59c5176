// Stand-in for DOTween's TweenSettingsExtensions and the Pause/Play controls of TweenExtensions: chained settings and
// callbacks that return the tween they were given.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops < -1 ? -1 : loops == 0 ? 1 : loops; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.onStart = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T Pause<T>(this T t) where T : Tween { t.playing = false; return t; }
        public static T Play<T>(this T t) where T : Tween { if (t.active && !t.complete) t.playing = true; return t; }
    }
}
