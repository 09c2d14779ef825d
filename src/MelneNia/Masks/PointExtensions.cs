/*
 * Static helpers over a face landmark array that pick landmarks by fixed index, build derived
 * points from midpoints and offsets, and measure distances used to scale masks. Each helper
 * indexes the array directly, so an array shorter than the helper's highest index throws
 * IndexOutOfRangeException.
 */
using OpenCVForUnity;

namespace MelneNia.Masks
{
    public static class PointExtensions
    {
        /// <summary>
        /// Midpoint of landmarks a and b; for example (10, 20) and (30, 40) give (20, 30).
        /// </summary>
        public static Point MedianPoint(this Point[] p, int a, int b)
        {
            var x = (float)(p[a].x + p[b].x) / 2.0f;
            var y = (float)(p[a].y + p[b].y) / 2.0f;
            return new Point(x, y);
        }

        /// <summary>
        /// Euclidean distance computed in single precision after converting both landmarks to
        /// Vector2.
        /// </summary>
        public static float Distance(this Point[] p, int a, int b)
        {
            var a1 = new UnityEngine.Vector2((float)p[a].x, (float)p[a].y);
            var b1 = new UnityEngine.Vector2((float)p[b].x, (float)p[b].y);

            var distance = UnityEngine.Vector2.Distance(a1, b1);
            return distance;
        }

        public static Point LeftEar(this Point[] p)
        { 
            return p[13];
        }

        public static Point RightEar(this Point[] p)
        {
            return p[1];
        }

        public static Point LeftEye(this Point[] p)
        {
            return p[31];
        }

        public static Point RightEye(this Point[] p)
        {
            return p[36];
        }

        public static Point LeftEyelash(this Point[] p)
        {
            return p[28];
        }

        public static Point RightEyelash(this Point[] p)
        {
            return p[33];
        }

        public static Point MouthTop(this Point[] p)
        {
            // The result is the midpoint of landmarks 48 and 54: each local holds the other axis,
            // and the constructor swaps them back.
            var x = (float)(p[48].y + p[54].y) / 2.0f;
            var y = (float)(p[48].x + p[54].x) / 2.0f;

            return new Point(y, x);
        }

        public static Point LowerLip(this Point[] p)
        {
            return p[57];
        }

        public static Point Nose(this Point[] p)
        {
            // Same midpoint scheme as MouthTop, for landmarks 46 and 47.
            var x = (float)(p[46].y + p[47].y) / 2.0f;
            var y = (float)(p[46].x + p[47].x) / 2.0f;
            return new Point(y, x);
        }

        public static float DistanceBetweenEars(this Point[] p)
        {
            return Distance(p, 1, 13);
        }

        public static float DistanceBetweenEyes(this Point[] p)
        {
            return Distance(p, 27, 32);
        }

        public static Point LeftCheek(this Point[] p)
        {
            // The cheek shares the height of Nose (midpoint of 46 and 47), with x midway between
            // landmarks 43 and 13.
            var y = (float)(p[46].y + p[47].y) / 2.0f;
            var x = (float)(p[43].x + p[13].x) / 2.0f;
            return new Point(x, y);
        }

        public static Point RightCheek(this Point[] p)
        {
            var y = (float)(p[46].y + p[47].y) / 2.0f;
            var x = (float)(p[39].x + p[1].x) / 2.0f;
            return new Point(x, y);
        }

        public static Point LeftForehead(this Point[] p)
        {
            // Shifts landmark 18 toward smaller y by the distance between landmarks 17 and 37;
            // RightForehead does the same for landmark 24 using landmarks 31 and 23.
            var distance = Distance(p, 17, 37);
            return new Point((float)p[18].x, (float)(p[18].y - distance));
        }

        public static Point RightForehead(this Point[] p)
        {
            var distance = Distance(p, 31, 23);
            return new Point((float)p[24].x, (float)(p[24].y - distance));
        }

        public static Point Forehead(this Point[] p)
        {
            var left = LeftForehead(p);
            var right = RightForehead(p);

            // Forehead is the midpoint of the two shifted points.
            var x = (float)(left.x + right.x) / 2.0f;
            var y = (float)(left.y + right.y) / 2.0f;
            return new Point(x, y);
        }

        public static Point EyeCenter(this Point[] p)
        {
            // Uses landmarks 31 and 36, a different pair from the 27 and 32 that
            // DistanceBetweenEyes measures.
            var left = LeftEye(p);
            var right = RightEye(p);

            var x = (float)(left.x + right.x) / 2.0f;
            var y = (float)(left.y + right.y) / 2.0f;
            return new Point(x, y);
        }

        public static float ScaleBasedOnEyes(this Point[] p)
        {
            // Grows linearly with eye distance: 280 gives 210 and 140 gives 105; the masks' inline
            // formulas use 240 in place of 210.
            float value = 210 * (DistanceBetweenEyes(p) / 280.0f);
            return value;
        }
    }
}
