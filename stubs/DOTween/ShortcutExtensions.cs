// Stand-in for DOTween (DG.Tweening): the Transform shortcuts DOMove, DOMoveY, DOScale, DORotate
// and DOLocalRotate. Start values are read when the tween starts playing.
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.position, v => target.position = v, endValue);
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
            return To(target, duration, () => target.localScale, v => target.localScale = v, endValue);
        }

        /// <summary>
        /// Turns to the Euler angles (degrees) the short way round on each axis.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.eulerAngles, v => target.eulerAngles = v,
                endValue, ShortestChange);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration)
        {
            return To(target, duration, () => target.localEulerAngles, v => target.localEulerAngles = v,
                endValue, ShortestChange);
        }

        /// <summary>
        /// Reads the start when the tween starts playing and goes from it by the change towards
        /// endValue (straight there unless change is given).
        /// </summary>
        private static Tweener To(Transform target, float duration, System.Func<Vector3> get, System.Action<Vector3> set,
            Vector3 endValue, System.Func<Vector3, Vector3, Vector3> change = null)
        {
            Vector3 start = Vector3.zero, delta = Vector3.zero;
            return new Tweener(target, duration,
                () =>
                {
                    start = get();
                    delta = change != null ? change(start, endValue) : endValue - start;
                },
                e => set(start + delta * e));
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
