// Stand-in for DOTween's shortcut extensions (DOFade on CanvasGroup, DOMoveX/Y, DOLocalMoveX,
// DORotate on Transform, DOAnchorPosX/Y on RectTransform) and DOVirtual.DelayedCall.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
            => Tweener.Float(target, () => target.alpha, v => target.alpha = v, endValue, duration);

        /// <summary>
        /// DOTween's DOMoveX, DOMoveY, DOLocalMoveX, DOAnchorPosX and DOAnchorPosY take an optional
        /// snapping argument after duration that rounds values to integers; these stubs have no
        /// such parameter.
        /// </summary>
        public static Tweener DOMoveX(this Transform target, float endValue, float duration)
            => Tweener.Float(target, () => target.position.x, v => { var p = target.position; p.x = v; target.position = p; }, endValue, duration);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
            => Tweener.Float(target, () => target.position.y, v => { var p = target.position; p.y = v; target.position = p; }, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
            => Tweener.Float(target, () => target.localPosition.x, v => { var p = target.localPosition; p.x = v; target.localPosition = p; }, endValue, duration);

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration)
            => Tweener.Float(target, () => target.anchoredPosition.x, v => { var p = target.anchoredPosition; p.x = v; target.anchoredPosition = p; }, endValue, duration);

        public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration)
            => Tweener.Float(target, () => target.anchoredPosition.y, v => { var p = target.anchoredPosition; p.y = v; target.anchoredPosition = p; }, endValue, duration);

        /// <summary>
        /// Fast: the shortest way to the rotation endValue; FastBeyond360: through the Euler angles;
        /// WorldAxisAdd / LocalAxisAdd: endValue is an amount added about the world / local axes.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            if (mode == RotateMode.WorldAxisAdd || mode == RotateMode.LocalAxisAdd)
            {
                bool world = mode == RotateMode.WorldAxisAdd;
                Quaternion from = Quaternion.identity;
                return new Tweener(target, duration,
                    () => from = world ? target.rotation : target.localRotation,
                    p =>
                    {
                        var add = Quaternion.Euler(endValue * p);
                        if (world) target.rotation = add * from;
                        else target.localRotation = from * add;
                    },
                    () => from = world ? Quaternion.Euler(endValue) * from : from * Quaternion.Euler(endValue));
            }
            Vector3 start = Vector3.zero, end = endValue;
            return new Tweener(target, duration,
                () => start = target.eulerAngles,
                p =>
                {
                    if (p >= 1f) target.rotation = Quaternion.Euler(end);
                    else if (mode == RotateMode.Fast) target.rotation = Quaternion.Slerp(Quaternion.Euler(start), Quaternion.Euler(end), p);
                    else target.rotation = Quaternion.Euler(start + (end - start) * p);
                },
                () => { var d = end - start; start = end; end += d; });
        }
    }

    public static class DOVirtual
    {
        /// <summary>Calls callback after delay seconds; by default in unscaled time, so a paused game doesn't hold it.</summary>
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
            => new DelayedCallTween(delay, callback).SetUpdate(ignoreTimeScale);
    }
}
