// Stand-in for VacuumShaders' Texture Adjustments (Adjust.CopyAndScale): a real resize, done by
// OpenCV's resize through the OpenCVForUnity stand-in, into a new texture.
using OpenCVForUnity;
using UnityEngine;

namespace VacuumShaders.TextureAdjustments
{
    public static class Adjust
    {
        /// <summary>
        /// Scales source's pixels (area averaging) into a new width x height texture given to
        /// destination; source stays as it is. mipChain goes to the new Texture2D.
        /// </summary>
        public static void CopyAndScale(ref Texture2D source, ref Texture2D destination, int width, int height,
            bool mipChain)
        {
            using (var from = new Mat())
            using (var to = new Mat())
            {
                Utils.fastTexture2DToMat(source, from);
                Imgproc.resize(from, to, new Size(width, height), 0, 0, Imgproc.INTER_AREA);
                var scaled = new Texture2D(width, height, TextureFormat.RGBA32, mipChain);
                Utils.fastMatToTexture2D(to, scaled);
                destination = scaled;
            }
        }
    }
}
