// Stand-in for OpenCVForUnity's function classes (Core, Imgproc, Video, Calib3d) and
// CascadeClassifier: each call goes to the same-named OpenCV 4 function through the shim.
namespace OpenCVForUnity
{
    public static class Core
    {
        public static void transpose(Mat src, Mat dst)
        {
            Native.Check(Native.cvshim_transpose(src.nativeObj, dst.nativeObj));
        }

        /// <summary>flipCode 0 flips top-bottom, 1 left-right, -1 both.</summary>
        public static void flip(Mat src, Mat dst, int flipCode)
        {
            Native.Check(Native.cvshim_flip(src.nativeObj, dst.nativeObj, flipCode));
        }

        /// <summary>A negative thickness fills the rectangle.</summary>
        public static void rectangle(Mat img, Point pt1, Point pt2, Scalar color, int thickness)
        {
            Native.Check(Native.cvshim_rectangle(img.nativeObj, pt1.x, pt1.y, pt2.x, pt2.y, color.val, thickness));
        }

        /// <summary>A negative thickness fills the circle.</summary>
        public static void circle(Mat img, Point center, int radius, Scalar color, int thickness)
        {
            Native.Check(Native.cvshim_circle(img.nativeObj, center.x, center.y, radius, color.val, thickness));
        }
    }

    public static class Imgproc
    {
        public const int COLOR_RGBA2GRAY = 11;
        public const int INTER_AREA = 3;

        public static void cvtColor(Mat src, Mat dst, int code)
        {
            Native.Check(Native.cvshim_cvt_color(src.nativeObj, dst.nativeObj, code));
        }

        public static void equalizeHist(Mat src, Mat dst)
        {
            Native.Check(Native.cvshim_equalize_hist(src.nativeObj, dst.nativeObj));
        }

        public static void resize(Mat src, Mat dst, Size dsize, double fx, double fy, int interpolation)
        {
            Native.Check(Native.cvshim_resize(src.nativeObj, dst.nativeObj, dsize.width, dsize.height, fx, fy, interpolation));
        }

        /// <summary>Fills corners with up to maxCorners strong corners inside mask (null: none).</summary>
        public static void goodFeaturesToTrack(Mat image, MatOfPoint corners, int maxCorners, double qualityLevel,
            double minDistance, Mat mask, int blockSize, bool useHarrisDetector, double k)
        {
            Native.Check(Native.cvshim_good_features_to_track(image.nativeObj, corners.nativeObj, maxCorners,
                qualityLevel, minDistance, mask == null ? new MatHandle() : mask.nativeObj, blockSize,
                useHarrisDetector ? 1 : 0, k));
        }
    }

    public static class Video
    {
        /// <summary>Follows prevPts from prevImg into nextImg: nextPts, with status 1 where found.</summary>
        public static void calcOpticalFlowPyrLK(Mat prevImg, Mat nextImg, MatOfPoint2f prevPts, MatOfPoint2f nextPts,
            MatOfByte status, MatOfFloat err)
        {
            Native.Check(Native.cvshim_calc_optical_flow_pyr_lk(prevImg.nativeObj, nextImg.nativeObj,
                prevPts.nativeObj, nextPts.nativeObj, status.nativeObj, err.nativeObj));
        }
    }

    public static class Calib3d
    {
        public static bool solvePnP(MatOfPoint3f objectPoints, MatOfPoint2f imagePoints, Mat cameraMatrix,
            MatOfDouble distCoeffs, Mat rvec, Mat tvec)
        {
            Native.Check(Native.cvshim_solve_pnp(objectPoints.nativeObj, imagePoints.nativeObj, cameraMatrix.nativeObj,
                distCoeffs.nativeObj, rvec.nativeObj, tvec.nativeObj, out int solved));
            return solved != 0;
        }

        /// <summary>A rotation vector to a 3x3 rotation matrix, or back.</summary>
        public static void Rodrigues(Mat src, Mat dst)
        {
            Native.Check(Native.cvshim_rodrigues(src.nativeObj, dst.nativeObj));
        }
    }

    public class CascadeClassifier
    {
        private readonly CascadeHandle nativeObj;

        /// <summary>An empty or unreadable path gives an empty classifier (detecting with it throws).</summary>
        public CascadeClassifier(string filename)
        {
            nativeObj = Native.Check(Native.cvshim_cascade_new(filename ?? ""));
        }

        /// <summary>Writes the found rectangles into objects; an empty maxSize sets no upper bound.</summary>
        public void detectMultiScale(Mat image, MatOfRect objects, double scaleFactor, int minNeighbors, int flags,
            Size minSize, Size maxSize)
        {
            Native.Check(Native.cvshim_cascade_detect(nativeObj, image.nativeObj, objects.nativeObj, scaleFactor,
                minNeighbors, flags, minSize.width, minSize.height, maxSize.width, maxSize.height));
        }
    }
}
