// Stand-in for DOTween's shortcut extension methods on Unity components (ShortcutExtensions and the audio module):
// each tweens one property of its target.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }
        static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.position, x => target.position = x, endValue, duration, Lerp, target);
        }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.To(() => target.localPosition.x, x => target.localPosition = new Vector3(x, target.localPosition.y, target.localPosition.z), endValue, duration, Lerp, target);
        }
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return DOTween.To(() => target.localScale, x => target.localScale = x, endValue, duration, Lerp, target);
        }
        public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(Vector3.one * endValue, duration); }

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return DOTween.To(() => target.volume, x => target.volume = x, Mathf.Clamp01(endValue), duration, Lerp, target);
        }
    }
}
