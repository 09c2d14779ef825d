// Stand-in for OpenCVForUnity's native binding: P/Invoke into the C shim (shim/cvshim.cpp, built
// by MelneNia.csproj as libcvshim.so) over Debian's OpenCV 4. A failure in OpenCV becomes a
// CvException carrying OpenCV's message.
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace OpenCVForUnity
{
    public class CvException : Exception
    {
        public CvException(string message) : base(message)
        {
        }
    }

    /// <summary>Owns a native cv::Mat; its finalizer frees the Mat when Dispose was not called.</summary>
    internal sealed class MatHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public MatHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return Native.cvshim_mat_delete(handle) == 0;
        }
    }

    /// <summary>Owns a native cv::CascadeClassifier.</summary>
    internal sealed class CascadeHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        public CascadeHandle() : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return Native.cvshim_cascade_delete(handle) == 0;
        }
    }

    internal static unsafe class Native
    {
        private const string Lib = "cvshim";

        /// <summary>Throws the shim's last error when rc is not 0.</summary>
        internal static void Check(int rc)
        {
            if (rc != 0)
            {
                throw new CvException(Marshal.PtrToStringUTF8(cvshim_last_error()));
            }
        }

        /// <summary>Throws the shim's last error when the native call gave back no object.</summary>
        internal static T Check<T>(T handle) where T : SafeHandle
        {
            if (handle.IsInvalid)
            {
                throw new CvException(Marshal.PtrToStringUTF8(cvshim_last_error()));
            }
            return handle;
        }

        [DllImport(Lib)] internal static extern IntPtr cvshim_last_error();

        [DllImport(Lib)] internal static extern MatHandle cvshim_mat_new();
        [DllImport(Lib)] internal static extern MatHandle cvshim_mat_new_size(int rows, int cols, int type);
        [DllImport(Lib)] internal static extern MatHandle cvshim_mat_new_roi(MatHandle m, int x, int y, int width, int height);
        [DllImport(Lib)] internal static extern MatHandle cvshim_mat_clone(MatHandle m);
        [DllImport(Lib)] internal static extern int cvshim_mat_delete(IntPtr m);
        [DllImport(Lib)] internal static extern int cvshim_mat_info(MatHandle m, out int rows, out int cols, out int type);
        [DllImport(Lib)] internal static extern int cvshim_mat_create(MatHandle m, int rows, int cols, int type);
        [DllImport(Lib)] internal static extern int cvshim_mat_set_to(MatHandle m, double[] scalar);
        [DllImport(Lib)] internal static extern int cvshim_mat_convert_to(MatHandle src, MatHandle dst, int type);
        [DllImport(Lib)] internal static extern int cvshim_mat_put(MatHandle m, int row, int col, double[] values, int count);
        [DllImport(Lib)] internal static extern int cvshim_mat_get(MatHandle m, int row, int col, double[] values, int capacity, out int count);
        [DllImport(Lib)] internal static extern int cvshim_mat_read(MatHandle m, byte* dst, nuint bytes);
        [DllImport(Lib)] internal static extern int cvshim_mat_write(MatHandle m, byte* src, nuint bytes);

        [DllImport(Lib)] internal static extern int cvshim_transpose(MatHandle src, MatHandle dst);
        [DllImport(Lib)] internal static extern int cvshim_flip(MatHandle src, MatHandle dst, int flipCode);
        [DllImport(Lib)] internal static extern int cvshim_rectangle(MatHandle m, double x1, double y1, double x2, double y2, double[] color, int thickness);
        [DllImport(Lib)] internal static extern int cvshim_circle(MatHandle m, double x, double y, int radius, double[] color, int thickness);
        [DllImport(Lib)] internal static extern int cvshim_cvt_color(MatHandle src, MatHandle dst, int code);
        [DllImport(Lib)] internal static extern int cvshim_equalize_hist(MatHandle src, MatHandle dst);
        [DllImport(Lib)] internal static extern int cvshim_resize(MatHandle src, MatHandle dst, double width, double height, double fx, double fy, int interpolation);
        [DllImport(Lib)] internal static extern int cvshim_good_features_to_track(MatHandle image, MatHandle corners, int maxCorners, double qualityLevel, double minDistance, MatHandle mask, int blockSize, int useHarris, double k);
        [DllImport(Lib)] internal static extern int cvshim_calc_optical_flow_pyr_lk(MatHandle prevImg, MatHandle nextImg, MatHandle prevPts, MatHandle nextPts, MatHandle status, MatHandle err);

        [DllImport(Lib)] internal static extern int cvshim_solve_pnp(MatHandle objectPoints, MatHandle imagePoints, MatHandle cameraMatrix, MatHandle distCoeffs, MatHandle rvec, MatHandle tvec, out int solved);
        [DllImport(Lib)] internal static extern int cvshim_rodrigues(MatHandle src, MatHandle dst);

        [DllImport(Lib)] internal static extern CascadeHandle cvshim_cascade_new([MarshalAs(UnmanagedType.LPUTF8Str)] string path);
        [DllImport(Lib)] internal static extern int cvshim_cascade_delete(IntPtr classifier);
        [DllImport(Lib)] internal static extern int cvshim_cascade_detect(CascadeHandle classifier, MatHandle image, MatHandle objects, double scaleFactor, int minNeighbors, int flags, double minWidth, double minHeight, double maxWidth, double maxHeight);

        [DllImport(Lib)] internal static extern MatHandle cvshim_imread_rgba([MarshalAs(UnmanagedType.LPUTF8Str)] string path);
    }
}
