// Stand-in for OpenCVForUnity's FaceTracker and FaceTrackerParams. The real tracker fits a trained
// model (tracker_model.json), which can't be had here; this one lays a fixed face-shaped template of
// 76 landmarks into each detected face rectangle and keeps it there: no fitting.
using System.Collections.Generic;

namespace OpenCVForUnity
{
    public class FaceTrackerParams
    {
        public bool robust;
        public int itol;
        public double ftol;
        public List<Size> ssize;

        public FaceTrackerParams(bool robust, int itol, double ftol, List<Size> ssize)
        {
            this.robust = robust;
            this.itol = itol;
            this.ftol = ftol;
            this.ssize = ssize;
        }
    }

    public class FaceTracker
    {
        /// <summary>
        /// The landmarks as fractions of the face rectangle (x right, y down), numbered as the
        /// scripts read them. "Left"/"right" mean the image's sides.
        /// </summary>
        private static readonly double[,] Template =
        {
            // 0-14 jaw: image-left ear (1), round the chin (6-8, 7 lowest), image-right ear (13)
            { 0.08, 0.30 }, { 0.09, 0.42 }, { 0.11, 0.54 }, { 0.14, 0.65 }, { 0.19, 0.75 },
            { 0.26, 0.84 }, { 0.36, 0.91 }, { 0.50, 0.95 }, { 0.64, 0.91 }, { 0.74, 0.84 },
            { 0.81, 0.75 }, { 0.86, 0.65 }, { 0.89, 0.54 }, { 0.91, 0.42 }, { 0.92, 0.30 },
            // 15-20 brow over the image-right eye, outer to inner (17, 18 its middle)
            { 0.84, 0.270 }, { 0.78, 0.250 }, { 0.71, 0.245 }, { 0.65, 0.245 }, { 0.59, 0.250 }, { 0.55, 0.265 },
            // 21-26 brow over the image-left eye, outer to inner (23, 24 its middle)
            { 0.16, 0.270 }, { 0.22, 0.250 }, { 0.29, 0.245 }, { 0.35, 0.245 }, { 0.41, 0.250 }, { 0.45, 0.265 },
            // 27-31 image-right eye: outer corner, top, inner corner, bottom, centre
            { 0.77, 0.380 }, { 0.68, 0.355 }, { 0.59, 0.380 }, { 0.68, 0.405 }, { 0.68, 0.380 },
            // 32-36 image-left eye: outer corner, top, inner corner, bottom, centre
            { 0.23, 0.380 }, { 0.32, 0.355 }, { 0.41, 0.380 }, { 0.32, 0.405 }, { 0.32, 0.380 },
            // 37-47 nose: bridge top, left side down to 39, under it 41, right side up from 43,
            // bridge middle 45, nostrils 46 and 47
            { 0.50, 0.400 }, { 0.46, 0.500 }, { 0.42, 0.570 }, { 0.45, 0.615 }, { 0.50, 0.620 }, { 0.55, 0.615 },
            { 0.58, 0.570 }, { 0.54, 0.500 }, { 0.50, 0.500 }, { 0.45, 0.600 }, { 0.55, 0.600 },
            // 48-54 corner, upper outer lip left to right, corner
            { 0.36, 0.750 }, { 0.40, 0.720 }, { 0.45, 0.700 }, { 0.50, 0.710 }, { 0.55, 0.700 }, { 0.60, 0.720 },
            { 0.64, 0.750 },
            // 55-59 lower outer lip right to left (57 lowest)
            { 0.60, 0.790 }, { 0.55, 0.810 }, { 0.50, 0.820 }, { 0.45, 0.810 }, { 0.40, 0.790 },
            // 60-62 upper inner lip left to right; 63-65 lower inner lip right to left (60 over 65)
            { 0.44, 0.745 }, { 0.50, 0.745 }, { 0.56, 0.745 }, { 0.56, 0.755 }, { 0.50, 0.755 }, { 0.44, 0.755 },
            // 66 mouth middle, 67 nose tip
            { 0.50, 0.750 }, { 0.50, 0.580 },
            // 68-75 forehead, cheeks, chin
            { 0.50, 0.15 }, { 0.30, 0.17 }, { 0.70, 0.17 }, { 0.22, 0.52 }, { 0.78, 0.52 },
            { 0.27, 0.64 }, { 0.73, 0.64 }, { 0.50, 0.88 }
        };

        private readonly string modelPath;
        private readonly List<Point[]> points = new List<Point[]>();

        /// <summary>The model file is kept but not read (see the top of this file).</summary>
        public FaceTracker(string filepath)
        {
            modelPath = filepath;
        }

        /// <summary>Lays the template into each rectangle, in that rectangle's pixel coordinates.</summary>
        public void addPoints(MatOfRect rects)
        {
            var faces = rects.toArray();
            lock (points)
            {
                foreach (var r in faces)
                {
                    var face = new Point[Template.GetLength(0)];
                    for (int i = 0; i < face.Length; i++)
                    {
                        face[i] = new Point(r.x + Template[i, 0] * r.width, r.y + Template[i, 1] * r.height);
                    }
                    points.Add(face);
                }
            }
        }

        /// <summary>Keeps the points; true when there are any.</summary>
        public bool track(Mat im, FaceTrackerParams p)
        {
            lock (points)
            {
                return points.Count > 0;
            }
        }

        /// <summary>One array of landmarks per face.</summary>
        public List<Point[]> getPoints()
        {
            lock (points)
            {
                return new List<Point[]>(points);
            }
        }

        public void reset()
        {
            lock (points)
            {
                points.Clear();
            }
        }
    }
}
