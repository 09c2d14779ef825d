// Stand-in for OpenCVForUnity's Utils (file lookup, texture <-> Mat copies) plus ImageFile, a
// stand-in-only image reader for the camera stand-in. Textures and Mats share one layout: RGBA,
// row 0 on top, no flips.
using System.IO;
using UnityEngine;

namespace OpenCVForUnity
{
    public static class Utils
    {
        private static readonly string[] CascadeDirectories =
        {
            "/usr/share/opencv4/haarcascades",
            "/usr/share/opencv4/lbpcascades"
        };

        /// <summary>
        /// The full path of a cascade in Debian's opencv-data folders, where the README's install
        /// also copies node-opencv's MCS eye cascades; "" when it is not there.
        /// </summary>
        public static string getFilePath(string filepath)
        {
            if (!string.IsNullOrEmpty(filepath))
            {
                foreach (var directory in CascadeDirectories)
                {
                    var path = Path.Combine(directory, filepath);
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }
            }
            return "";
        }

        /// <summary>Makes mat a CV_8UC4 Mat of the texture's size holding its pixels.</summary>
        public static void fastTexture2DToMat(Texture2D texture2D, Mat mat)
        {
            mat.Write<Color32>(texture2D.height, texture2D.width, CvType.CV_8UC4, texture2D.GetPixels32());
        }

        /// <summary>Copies a CV_8UC4 Mat of the texture's size into the texture.</summary>
        public static void fastMatToTexture2D(Mat mat, Texture2D texture2D)
        {
            if (mat.type() != CvType.CV_8UC4 || mat.rows() != texture2D.height || mat.cols() != texture2D.width)
            {
                throw new CvException("fastMatToTexture2D needs a CV_8UC4 Mat of " + texture2D.height + " rows and "
                    + texture2D.width + " cols, not " + CvType.typeToString(mat.type()) + " " + mat.rows() + "x" + mat.cols());
            }
            var pixels = new Color32[texture2D.width * texture2D.height];
            mat.Read<Color32>(pixels);
            texture2D.SetPixels32(pixels);
            texture2D.Apply();
        }
    }

    public static class ImageFile
    {
        /// <summary>The pixels of an image file (anything OpenCV decodes), RGBA, row 0 on top.</summary>
        public static Color32[] Read(string path, out int width, out int height)
        {
            using (var mat = new Mat(Native.cvshim_imread_rgba(path)))
            {
                width = mat.cols();
                height = mat.rows();
                var pixels = new Color32[width * height];
                mat.Read<Color32>(pixels);
                return pixels;
            }
        }
    }
}
