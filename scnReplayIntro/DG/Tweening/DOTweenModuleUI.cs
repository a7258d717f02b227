/*
 * Extension that tweens a RectTransform's anchoredPosition from its current value to endValue over
 * duration seconds.
 */
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using UnityEngine;
using UnityEngine.UI;
using Color = UnityEngine.Color;
using DG.Tweening.Core.Easing;

namespace DG.Tweening
{
    public static class DOTweenModuleUI
    {
        public static TweenerCore<Vector2, Vector2, VectorOptions> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            var t = DOTween.To(() => target.anchoredPosition, x => target.anchoredPosition = x, endValue, duration);
            // Snapping rounds values to whole numbers; SetTarget lets a later DOKill on the
            // transform find and stop this tween.
            t.SetOptions(snapping).SetTarget(target);
            return t;
        }
    }
}
