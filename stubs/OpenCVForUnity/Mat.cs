// Stand-in for OpenCVForUnity's Mat and the MatOf* vectors: each wraps a native cv::Mat owned by
// the shim (see Native.cs). The MatOf* classes hold n x 1 Mats of OpenCV's vector types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace OpenCVForUnity
{
    public class Mat : IDisposable
    {
        internal readonly MatHandle nativeObj;

        public Mat() : this(Native.cvshim_mat_new())
        {
        }

        public Mat(int rows, int cols, int type) : this(Native.cvshim_mat_new_size(rows, cols, type))
        {
        }

        public Mat(Size size, int type) : this((int)size.height, (int)size.width, type)
        {
        }

        /// <summary>The part of m inside roi; it shares m's pixels.</summary>
        public Mat(Mat m, Rect roi) : this(Native.cvshim_mat_new_roi(m.nativeObj, roi.x, roi.y, roi.width, roi.height))
        {
        }

        internal Mat(MatHandle handle)
        {
            nativeObj = Native.Check(handle);
        }

        private (int rows, int cols, int type) Info()
        {
            Native.Check(Native.cvshim_mat_info(nativeObj, out int rows, out int cols, out int type));
            return (rows, cols, type);
        }

        public int rows() => Info().rows;
        public int cols() => Info().cols;
        public int type() => Info().type;
        public long total()
        {
            var info = Info();
            return (long)info.rows * info.cols;
        }

        public Size size()
        {
            var info = Info();
            return new Size(info.cols, info.rows);
        }

        public Mat clone()
        {
            return new Mat(Native.cvshim_mat_clone(nativeObj));
        }

        public void setTo(Scalar s)
        {
            Native.Check(Native.cvshim_mat_set_to(nativeObj, s.val));
        }

        /// <summary>Converts to rtype's depth; the channels stay.</summary>
        public void convertTo(Mat m, int rtype)
        {
            Native.Check(Native.cvshim_mat_convert_to(nativeObj, m.nativeObj, rtype));
        }

        /// <summary>Writes the values channel by channel from (row, col) on, row after row.</summary>
        public void put(int row, int col, params double[] data)
        {
            Native.Check(Native.cvshim_mat_put(nativeObj, row, col, data, data.Length));
        }

        /// <summary>The channel values of the element at (row, col).</summary>
        public double[] get(int row, int col)
        {
            var values = new double[4];
            Native.Check(Native.cvshim_mat_get(nativeObj, row, col, values, values.Length, out int count));
            Array.Resize(ref values, count);
            return values;
        }

        public void Dispose()
        {
            nativeObj.Dispose();
        }

        /// <summary>Makes this a rows x cols Mat of type and copies data into it.</summary>
        internal unsafe void Write<T>(int rows, int cols, int type, ReadOnlySpan<T> data) where T : unmanaged
        {
            Native.Check(Native.cvshim_mat_create(nativeObj, rows, cols, type));
            ReadOnlySpan<byte> bytes = MemoryMarshal.AsBytes(data);
            fixed (byte* p = bytes)
            {
                Native.Check(Native.cvshim_mat_write(nativeObj, p, (nuint)bytes.Length));
            }
        }

        /// <summary>Copies all elements into data, which must be just as large.</summary>
        internal unsafe void Read<T>(Span<T> data) where T : unmanaged
        {
            Span<byte> bytes = MemoryMarshal.AsBytes(data);
            fixed (byte* p = bytes)
            {
                Native.Check(Native.cvshim_mat_read(nativeObj, p, (nuint)bytes.Length));
            }
        }

        /// <summary>Makes this an n x 1 Mat of type, each item's channel values one element; none leaves it empty.</summary>
        internal void WriteVector<TItem, T>(TItem[] a, int type, Func<TItem, T[]> channels) where T : unmanaged
        {
            if (a == null || a.Length == 0)
            {
                return;
            }
            Write<T>(a.Length, 1, type, a.SelectMany(channels).ToArray());
        }

        internal Point[] ReadPoints<T>(int type) where T : unmanaged
        {
            var v = ReadVector<T>(type);
            var a = new Point[v.Length / 2];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = new Point(Convert.ToDouble(v[2 * i]), Convert.ToDouble(v[2 * i + 1]));
            }
            return a;
        }

        /// <summary>All channel values of an n x 1 vector Mat of the expected type.</summary>
        internal T[] ReadVector<T>(int expectedType) where T : unmanaged
        {
            var (rows, cols, type) = Info();
            if ((long)rows * cols == 0)
            {
                return new T[0];
            }
            if (type != expectedType)
            {
                throw new CvException("Mat of " + CvType.typeToString(type) + " where "
                    + CvType.typeToString(expectedType) + " was expected");
            }
            var values = new T[(long)rows * cols * ((type >> 3) + 1)];
            Read<T>(values);
            return values;
        }
    }

    public class MatOfRect : Mat
    {
        public MatOfRect(params Rect[] a)
        {
            WriteVector(a, CvType.CV_32SC4, r => new[] { r.x, r.y, r.width, r.height });
        }

        public Rect[] toArray()
        {
            var v = ReadVector<int>(CvType.CV_32SC4);
            var a = new Rect[v.Length / 4];
            for (int i = 0; i < a.Length; i++)
            {
                a[i] = new Rect(v[4 * i], v[4 * i + 1], v[4 * i + 2], v[4 * i + 3]);
            }
            return a;
        }

        public List<Rect> toList()
        {
            return new List<Rect>(toArray());
        }
    }

    public class MatOfPoint : Mat
    {
        public MatOfPoint(params Point[] a)
        {
            WriteVector(a, CvType.CV_32SC2, p => new[] { (int)p.x, (int)p.y });
        }

        public Point[] toArray() => ReadPoints<int>(CvType.CV_32SC2);
    }

    public class MatOfPoint2f : Mat
    {
        public MatOfPoint2f(params Point[] a)
        {
            fromArray(a);
        }

        public void fromArray(params Point[] a)
        {
            WriteVector(a, CvType.CV_32FC2, p => new[] { (float)p.x, (float)p.y });
        }

        public Point[] toArray() => ReadPoints<float>(CvType.CV_32FC2);
    }

    public class MatOfPoint3f : Mat
    {
        public MatOfPoint3f(params Point3[] a)
        {
            WriteVector(a, CvType.CV_32FC3, p => new[] { (float)p.x, (float)p.y, (float)p.z });
        }
    }

    public class MatOfDouble : Mat
    {
        public MatOfDouble(params double[] a)
        {
            if (a != null && a.Length > 0)
            {
                Write<double>(a.Length, 1, CvType.CV_64FC1, a);
            }
        }
    }

    /// <summary>Filled by OpenCV (calcOpticalFlowPyrLK's errors).</summary>
    public class MatOfFloat : Mat
    {
    }

    /// <summary>Filled by OpenCV (calcOpticalFlowPyrLK's status).</summary>
    public class MatOfByte : Mat
    {
    }
}
