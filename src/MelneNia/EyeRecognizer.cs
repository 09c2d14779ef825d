/*
 * Counts eyes in an OpenCV image using a Haar cascade classifier picked by the static
 * DatabaseToUse setting. Prepare loads that cascade into a static classifier shared by all
 * instances and creates this instance's result buffer, so it must run before NumberOfEyesInMat.
 * Each detection overwrites the static EyeCount and notifies SROptions.Current that the property
 * changed.
 */
using UnityEngine;
using UnityEngine.UI;
using OpenCVForUnity;
using Rect = OpenCVForUnity.Rect;

namespace MelneNia
{
    public class EyeRecognizer
    {
        private static CascadeClassifier classifier;
        private MatOfRect eyes;

        /// <summary>
        /// Only LoadDatabase reads this, so a new value takes effect at the next Prepare call.
        /// </summary>
        private static EyeDatabase _DatabaseToUse = EyeDatabase.EyeTree;

        public static EyeDatabase DatabaseToUse
        {
            get { return _DatabaseToUse; }
            set { _DatabaseToUse = value; }
        }

        private static readonly Size MinSize = new Size(5, 5);
        /// <summary>
        /// An empty Size, which OpenCV treats as no upper limit on how large a detection can be.
        /// </summary>
        private static readonly Size MaxSize = new Size();

        private static void LoadDatabase()
        {
            string databaseFile;
            switch (_DatabaseToUse)
            {
                case EyeDatabase.EyeMCSBig:
                    databaseFile = "haarcascade_mcs_eyepair_big.xml";
                    break;
                case EyeDatabase.EyeMCSLeft:
                    databaseFile = "haarcascade_mcs_lefteye.xml";
                    break;
                case EyeDatabase.EyeMCSRight:
                    databaseFile = "haarcascade_mcs_righteye.xml";
                    break;
                case EyeDatabase.EyeMCSSmall:
                    databaseFile = "haarcascade_mcs_eyepair_small.xml";
                    break;
                case EyeDatabase.EyeTree:
                    databaseFile = "haarcascade_eye.xml";
                    break;
                case EyeDatabase.EyeTreeEyeglasses:
                    databaseFile = "haarcascade_eye_tree_eyeglasses.xml";
                    break;
                default:
                    databaseFile = string.Empty;
                    break;
            }
            Debug.LogFormat("Loading {0}", databaseFile);
            // Replaces the classifier for every instance, not just the one calling Prepare.
            classifier = new CascadeClassifier(Utils.getFilePath(databaseFile));
        }

        public static int EyeCount { get; private set; }

        public void Prepare()
        {
            LoadDatabase();
            eyes = new MatOfRect();
        }

        public static bool CropToEyes = false;

        public int NumberOfEyesInMat(Mat image, Rect roi)
        {
            // When cropping, the search runs on a view of roi that shares image's pixels, so any
            // rectangles found are relative to roi's corner. The view is disposed straight after.
            if (CropToEyes)
            {
                Mat imageROI = new Mat(image, roi);
                // 1.05 shrinks the search scale by 5% per pass, and 4 is how many overlapping
                // candidates a hit needs to be kept.
                classifier.detectMultiScale(imageROI, eyes, 1.05, 4, 6, MinSize, MaxSize);
                imageROI.Dispose();
            }
            else
            {
                classifier.detectMultiScale(image, eyes, 1.05, 4, 6, MinSize, MaxSize);
            }
            EyeCount = (int)eyes.total();
            SROptions.Current.OnPropertyChanged("EyeCount");
            return eyes.rows();
        }
    }
}
