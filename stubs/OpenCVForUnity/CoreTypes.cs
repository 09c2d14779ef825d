// Stand-in for OpenCVForUnity's value types (Point, Point3, Size, Rect, Scalar) and CvType.
namespace OpenCVForUnity
{
    public class Point
    {
        public double x;
        public double y;

        public Point()
        {
        }

        public Point(double x, double y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Point3
    {
        public double x;
        public double y;
        public double z;

        public Point3(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Size
    {
        public double width;
        public double height;

        public Size()
        {
        }

        public Size(double width, double height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Rect
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public Rect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Point tl()
        {
            return new Point(x, y);
        }

        public Point br()
        {
            return new Point(x + width, y + height);
        }

        public double area()
        {
            return (double)width * height;
        }
    }

    /// <summary>
    /// Only the one- and four-value constructors; the library's Scalar also takes two or three
    /// values or an array.
    /// </summary>
    public class Scalar
    {
        public readonly double[] val = new double[4];

        public Scalar(double v0)
        {
            val[0] = v0;
        }

        public Scalar(double v0, double v1, double v2, double v3)
        {
            val[0] = v0;
            val[1] = v1;
            val[2] = v2;
            val[3] = v3;
        }
    }

    /// <summary>OpenCV's type codes: depth in the low 3 bits, channels - 1 above them.</summary>
    public static class CvType
    {
        public const int CV_8U = 0;
        public const int CV_32S = 4;
        public const int CV_32F = 5;
        public const int CV_64F = 6;

        public const int CV_8UC1 = CV_8U;
        public const int CV_8UC4 = CV_8U + (3 << 3);
        public const int CV_32SC2 = CV_32S + (1 << 3);
        public const int CV_32SC4 = CV_32S + (3 << 3);
        public const int CV_32FC1 = CV_32F;
        public const int CV_32FC2 = CV_32F + (1 << 3);
        public const int CV_32FC3 = CV_32F + (2 << 3);
        public const int CV_64FC1 = CV_64F;

        private static readonly string[] DepthNames =
            { "CV_8U", "CV_8S", "CV_16U", "CV_16S", "CV_32S", "CV_32F", "CV_64F", "CV_16F" };

        /// <summary>
        /// Always appends C and the channel count; OpenCV's own typeToString writes counts over
        /// four as C(n), for example C(5).
        /// </summary>
        public static string typeToString(int type)
        {
            return DepthNames[type & 7] + "C" + ((type >> 3) + 1);
        }
    }
}
