using System;
using MelneNia.Masks;
using OpenCVForUnity;

namespace MelneNia
{
    /// <summary>
    /// Tells from the latest tracked landmarks whether the mouth is open or the eyebrows are
    /// raised. Both measures are taken over the distance between the eye centres, so they do not
    /// depend on how far the face is from the camera.
    /// </summary>
    public class GestureRecognizer
    {
        public static bool IsMouthGestureEnabled = true;

        /// <summary>
        /// Opening between the inner lips over the eye distance; a resting mouth is about 0.03.
        /// </summary>
        public static float MouthThreshold = 0.3f;

        /// <summary>
        /// How many of the mouth's three point pairs must pass the threshold.
        /// </summary>
        public static int MinMouthConfirmations = 2;

        public static bool IsEyebrowGestureEnabled = true;

        /// <summary>
        /// Height of an eyebrow point above its eye centre over the eye distance; resting brows
        /// are about 0.375.
        /// </summary>
        public static float EyebrowThreshold = 0.5f;

        /// <summary>
        /// How many of the four eyebrow points must pass the threshold.
        /// </summary>
        public static int MinEyebrowConfirmations = 3;

        private const int LeftEyeCentre = 31;
        private const int RightEyeCentre = 36;

        /// <summary>
        /// Upper and lower inner lip points facing each other.
        /// </summary>
        private static readonly int[,] MouthPairs = { { 60, 65 }, { 61, 64 }, { 62, 63 } };

        /// <summary>
        /// Middle eyebrow points, each with the eye centre below it.
        /// </summary>
        private static readonly int[,] EyebrowPoints =
        {
            { 17, LeftEyeCentre }, { 18, LeftEyeCentre }, { 23, RightEyeCentre }, { 24, RightEyeCentre }
        };

        private Point[] points;

        /// <summary>
        /// Hands over a tracked frame's landmarks, or null when there is no face. The array is
        /// copied, as the caller reuses it for later frames.
        /// </summary>
        public void UpdatePoints(Point[] points)
        {
            this.points = points == null ? null : (Point[])points.Clone();
        }

        public bool IsMouthOpen
        {
            get
            {
                return IsMouthGestureEnabled &&
                    Confirmations(MouthPairs, MouthThreshold, (p, a, b) => p.Distance(a, b)) >= MinMouthConfirmations;
            }
        }

        public bool IsEyebrowsRaised
        {
            get
            {
                // Image y grows downward, so a brow above its eye has the smaller y.
                return IsEyebrowGestureEnabled &&
                    Confirmations(EyebrowPoints, EyebrowThreshold, (p, brow, eye) => p[eye].y - p[brow].y) >= MinEyebrowConfirmations;
            }
        }

        /// <summary>
        /// How many of the point pairs measure more than the threshold, in eye distances; none
        /// without points.
        /// </summary>
        private int Confirmations(int[,] pairs, float threshold, Func<Point[], int, int, double> measure)
        {
            var p = points;
            if (p == null || p.Length <= 65)
            {
                return 0;
            }

            var eyeDistance = p.Distance(LeftEyeCentre, RightEyeCentre);
            if (eyeDistance <= 0)
            {
                return 0;
            }

            int confirmations = 0;
            for (int i = 0; i < pairs.GetLength(0); i++)
            {
                if (measure(p, pairs[i, 0], pairs[i, 1]) / eyeDistance > threshold)
                {
                    confirmations++;
                }
            }

            return confirmations;
        }
    }
}
