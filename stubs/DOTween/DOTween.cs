// Stand-in for DOTween's DOTween class: makes tweens and sequences, and keeps the active ones, which a hidden runner
// object advances by Time.deltaTime on every Update of the player loop; a tween whose target is destroyed is killed.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal const Ease defaultEaseType = Ease.OutQuad;
        internal static readonly List<Tween> tweens = new List<Tween>();
        static DOTweenComponent runner;

        internal static DOTweenComponent Runner
        {
            get
            {
                if (runner == null)
                {
                    tweens.Clear();
                    var go = new GameObject("[DOTween]") { hideFlags = HideFlags.HideAndDontSave };
                    UnityEngine.Object.DontDestroyOnLoad(go);
                    runner = go.AddComponent<DOTweenComponent>();
                }
                return runner;
            }
        }

        internal static T Add<T>(T t, object target = null) where T : Tween
        {
            _ = Runner;
            t.target = target;
            tweens.Add(t);
            return t;
        }

        internal static Tweener To<T>(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, object target)
        {
            return Add(new ValueTweener<T>(getter, setter, endValue, duration, lerp), target);
        }

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            return To(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, null);
        }
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration)
        {
            return To(getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), null);
        }
        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            return To(getter, setter, endValue, duration, (a, b, t) => a + (b - a) * t, null);
        }

        public static Sequence Sequence() { return Add(new Sequence()); }
    }

    // The runner on DOTween's hidden object.
    sealed class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            foreach (var t in DOTween.tweens.ToArray())
            {
                if (!t.active || !t.playing) continue;
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                try { t.Goto(t.elapsed + Time.deltaTime); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    t.Kill();
                }
            }
        }
    }
}
