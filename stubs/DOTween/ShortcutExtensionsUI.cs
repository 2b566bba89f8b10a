// Stand-in for DOTween's uGUI and audio modules (DOTweenModuleUI, DOTweenModuleAudio): anchors
// and size of a RectTransform, alpha of a CanvasGroup or a Graphic, colour of a Graphic (Image,
// RawImage) and volume of an AudioSource; the component called on is the tween's target.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static Tweener DOAnchorMax(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenManager.To(target, () => target.anchorMax, x => target.anchorMax = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DOAnchorMin(this RectTransform target, Vector2 endValue, float duration)
        {
            return TweenManager.To(target, () => target.anchorMin, x => target.anchorMin = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        /// <summary>snapping rounds the size to whole units.</summary>
        public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return TweenManager.To(target, () => target.sizeDelta,
                x => target.sizeDelta = snapping ? new Vector2(Mathf.Round(x.x), Mathf.Round(x.y)) : x,
                endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return TweenManager.To(target, () => target.alpha, x => target.alpha = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        /// <summary>Tweens the alpha only; the colour channels stay free for others to change.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return TweenManager.To(target, () => target.color.a, a =>
            {
                var c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return TweenManager.To(target, () => target.color, x => target.color = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }
    }

    public static class DOTweenModuleAudio
    {
        /// <summary>The volume end value is kept within 0..1.</summary>
        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            endValue = Mathf.Clamp01(endValue);
            return TweenManager.To(target, () => target.volume, x => target.volume = x, endValue, duration, TweenManager.Lerp, TweenManager.Distance);
        }
    }
}
