/*
 * Estimates head orientation from face landmarks with solvePnP against a five-point 3D face model.
 * RunEstimationPose builds an approximate camera matrix and pairs five landmarks with the model
 * points in order. It solves for rvec and tvec, then writes angles derived from the rotation into
 * the static rotation vector shared by all instances.
 */
using OpenCVForUnity;
using UnityEngine;

namespace MelneNia
{
    public class SimplePositioner
    {
        private OpenCVForUnity.Mat camMatrix;
        OpenCVForUnity.MatOfPoint3f objectPoints = new OpenCVForUnity.MatOfPoint3f(new OpenCVForUnity.Point3[]{
				new OpenCVForUnity.Point3(-31, 72, 86),//l eye
				new OpenCVForUnity.Point3(31, 72, 86),//r eye
				new OpenCVForUnity.Point3(0, 40, 114),//nose
				new OpenCVForUnity.Point3(-23, 19, 76),//l mouth
				new OpenCVForUnity.Point3(23, 19, 76),//r mouth
        });

        public static UnityEngine.Vector3 rotation= new UnityEngine.Vector3();

        OpenCVForUnity.Mat rvec = new OpenCVForUnity.Mat();
        OpenCVForUnity.Mat tvec = new OpenCVForUnity.Mat();
        OpenCVForUnity.MatOfPoint2f imagePoints = new OpenCVForUnity.MatOfPoint2f();

        public void RunEstimationPose (OpenCVForUnity.Mat rgbaMat, OpenCVForUnity.Point[] points)
        {
            // The focal length is the larger image side and the principal point is the centre: a
            // 200x112 Mat gives f 200, cx 100, cy 56, with zero distortion.
            int max_d = Mathf.Max(rgbaMat.rows(), rgbaMat.cols());
            camMatrix = new OpenCVForUnity.Mat(3, 3, OpenCVForUnity.CvType.CV_64FC1);
            camMatrix.put(0, 0, max_d);
            camMatrix.put(0, 1, 0);
            camMatrix.put(0, 2, rgbaMat.cols() / 2.0f);
            camMatrix.put(1, 0, 0);
            camMatrix.put(1, 1, max_d);
            camMatrix.put(1, 2, rgbaMat.rows() / 2.0f);
            camMatrix.put(2, 0, 0);
            camMatrix.put(2, 1, 0);
            camMatrix.put(2, 2, 1.0f);

            OpenCVForUnity.MatOfDouble distCoeffs = new OpenCVForUnity.MatOfDouble(new double[4]);

            // points needs at least 68 entries; the five indices pair by position with the eye,
            // nose and mouth model points.
            imagePoints.fromArray (points[31], points[36], points[67], points[48], points[54]);
      
            OpenCVForUnity.Calib3d.solvePnP(objectPoints, imagePoints, camMatrix, distCoeffs, rvec, tvec);

            try
            {
                OpenCVForUnity.Mat rotMat = new OpenCVForUnity.Mat(3, 1, OpenCVForUnity.CvType.CV_64FC1);
                // Takes the first row of the Rodrigues matrix, offset by +π/2 and −π; an exception
                // here is logged and leaves rotation unchanged or partly updated.
                OpenCVForUnity.Calib3d.Rodrigues(rvec, rotMat);

                rotation.x  = (float)rotMat.get (0, 0)[0] + Mathf.PI / 2;
                rotation.y  = (float)rotMat.get (0, 1)[0] - Mathf.PI;
                rotation.z  = (float)rotMat.get (0, 2)[0];
            } 
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogFormat("Exception! {0}", e);
            }
        }
    }
}
