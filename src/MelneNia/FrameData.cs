using OpenCVForUnity;
using UnityEngine;

namespace MelneNia
{
    /// <summary>
    /// One camera frame as the CV code sees it: its pictures, the face found in it and the
    /// features tracked by optical flow. The apps keep two of these, the current and the previous
    /// frame, and swap them after each frame.
    /// </summary>
    internal struct FrameData
    {
        public Point[] points;
        public Mat rgbaMat;
        public Mat grayMat;
        public Texture2D texture;
        public Texture2D grayTexture;
        public MatOfPoint2f features;

        /// <summary>
        /// Optical flow's per-feature error and found status.
        /// </summary>
        public MatOfFloat errors;
        public MatOfByte status;

        public bool hasFace;
        public OpenCVForUnity.Rect facePosition;
    }
}
