// Stand-in for DOTween (DG.Tweening): the Transform shortcuts DOMove, DOMoveY, DOScale, DORotate
// and DOLocalRotate. Start values are read when the tween starts playing.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero;
            return new Tweener(target, duration,
                () => start = target.position,
                e => target.position = Vector3.LerpUnclamped(start, endValue, e));
        }

        /// <summary>
        /// Moves only y; x and z stay free to change meanwhile.
        /// </summary>
        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float start = 0f;
            return new Tweener(target, duration,
                () => start = target.position.y,
                e =>
                {
                    Vector3 p = target.position;
                    p.y = start + (endValue - start) * e;
                    target.position = p;
                });
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.one;
            return new Tweener(target, duration,
                () => start = target.localScale,
                e => target.localScale = Vector3.LerpUnclamped(start, endValue, e));
        }

        /// <summary>
        /// Turns to the Euler angles (degrees) the short way round on each axis.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero, change = Vector3.zero;
            return new Tweener(target, duration,
                () =>
                {
                    start = target.eulerAngles;
                    change = ShortestChange(start, endValue);
                },
                e => target.rotation = Quaternion.Euler(start + change * e));
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            Vector3 start = Vector3.zero, change = Vector3.zero;
            return new Tweener(target, duration,
                () =>
                {
                    start = target.localEulerAngles;
                    change = ShortestChange(start, endValue);
                },
                e => target.localRotation = Quaternion.Euler(start + change * e));
        }

        private static Vector3 ShortestChange(Vector3 from, Vector3 to)
        {
            return new Vector3(ShortestChange(from.x, to.x), ShortestChange(from.y, to.y), ShortestChange(from.z, to.z));
        }

        private static float ShortestChange(float from, float to)
        {
            float change = (to - from) % 360f;
            if (change > 180f)
                change -= 360f;
            else if (change < -180f)
                change += 360f;
            return change;
        }
    }
}
