// Stand-in for DOTween's UI module: shortcut tweens of RectTransform and the UI components.
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
        {
            return DOTween.To(() => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, Lerp, target);
        }
    }
}
