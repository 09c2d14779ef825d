/*
 * Runs live face detection and landmark tracking on the camera feed, while the feed itself is
 * shown on this object's quad. StartCV loads the static cascade and tracker, then starts PrepareCV
 * and CVLoop together. PrepareCV opens a camera and allocates the frame buffers. CVLoop waits for
 * initDone and a fresh frame. Each cycle, the main thread snapshots and downscales the camera
 * image into currentFrame. A single-thread pool then orients it, makes an equalized gray image,
 * detects a face, seeds the tracker and tracks. The continuation re-arms the cycle on the main
 * thread, and the phase value keeps only one job in flight over the shared currentFrame, faces and
 * lastTrackStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Fabric;
using Fabric.Crashlytics;
using Fabric.Answers;
using UnityEngine;
using OpenCVForUnity;
using VacuumShaders.TextureAdjustments;
using U3D.Threading;
using U3D.Threading.Tasks;
using System.Linq;

namespace MelneNia
{
	public class NextNorbenoApp : MonoBehaviour
	{
		/// <summary>
		/// CVLoop copies a frame on the main thread, hands it to the worker, then waits until the
		/// worker's continuation sets the phase back to CopyTextures.
		/// </summary>
		private enum CVPhase {
			CopyTextures,
			DetectFaces,
			WaitingForDetection
		}

		private WebCamTexture webCamTexture;
		private WebCamDevice webCamDevice;
		public bool shouldUseFrontFacing = false;

		/// <summary>
		/// Static, so every instance shares the one cascade and tracker that LoadTracker creates.
		/// </summary>
		private static CascadeClassifier cascade;
		/// <summary>
		/// Reused output buffer for detectMultiScale; DetectFaces overwrites it each frame.
		/// </summary>
		private MatOfRect faces;

		private int cameraWidth  = 720;
		private int cameraHeight = 1280;

		private bool initDone = false;

		private static FaceTracker faceTracker;
		private FaceTrackerParams faceTrackerParams;

		private Point[] scaledPoints;

		private FrameData currentFrame, previousFrame;
		private Texture2D copyOfWebCamTexture;
		/// <summary>
		/// Created in CVLoop with maxThreads 1, so background CV jobs run one at a time.
		/// </summary>
		private ThreadPool threadPool;

		// Frame information 
		int cvWidth = 200;
		/// <summary>
		/// Placeholder until PrepareCV derives the real value from the camera's aspect ratio.
		/// </summary>
		int cvHeight = 4;
		private ScreenOrientation screenOrientation;

		// Rectangle sizes for detection
		private float currentScale;
		private Size minFaceSize;
		private Size maxFaceSize;
		/// <summary>
		/// stopCVLoop, set in OnDisable, asks CVLoop to exit after its current iteration;
		/// isCVLoopStopped becomes true once it has.
		/// </summary>
		private bool isCVLoopStopped = true;

		/// <summary>
		/// Written by TrackFace on the worker thread and read by UpdateMaskPosition on the main
		/// thread.
		/// </summary>
		private bool lastTrackStatus;

		private bool stopCVLoop = false;

		public Camera CVCamera;

		/// <summary>
		/// Creates the tracker and cascade only on the first call; later calls from any instance
		/// keep the existing static ones.
		/// </summary>
		public static void LoadTracker () 
		{
			if (faceTracker == null) {
				String  modelFilePath = Utils.getFilePath ("tracker_model.json");
				String  cascadeFilePath = Utils.getFilePath ("lbpcascade_frontalface.xml");

				var tracker = new FaceTracker (modelFilePath);
				var cascade = new CascadeClassifier (cascadeFilePath);
				NextNorbenoApp.faceTracker = tracker;
				NextNorbenoApp.cascade = cascade;
			}
		}

		private void Start () {
			StartCV ();
		}

		private void StartCV () {
			NextNorbenoApp.LoadTracker();

			if (faces == null) {
				faces = new MatOfRect ();
			}

			List<Size> sizes = new List<Size>();
			sizes.Add (new Size (44, 44));
			sizes.Add (new Size (22, 22));
			sizes.Add (new Size (11, 11));
			faceTrackerParams = new FaceTrackerParams (true, 25, 0.1, sizes);

			// CVLoop polls IsCVCameraInitialized every frame, so it idles until PrepareCV sets
			// initDone.
			StartCoroutine (PrepareCV ());
			StartCoroutine (CVLoop ());
		}

		private IEnumerator PrepareCV () {
			// On a restart, the old camera is stopped and initDone is cleared, so CVLoop's
			// readiness check fails until the new camera is set up.
			if (webCamTexture != null) {
				if (NextNorbenoApp.faceTracker != null) {
					NextNorbenoApp.faceTracker.reset ();
				}
				webCamTexture.Stop ();
				initDone = false;
			}

			cameraWidth = 1280;
			cameraHeight = 720;

			// Takes the first device whose facing matches shouldUseFrontFacing and requests
			// 1280x720 at 20 fps; the size actually delivered is read back below.
			for (int cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++) {
				if (WebCamTexture.devices [cameraIndex].isFrontFacing == shouldUseFrontFacing) {
					webCamDevice = WebCamTexture.devices [cameraIndex];
					webCamTexture = new WebCamTexture (webCamDevice.name, cameraWidth, cameraHeight, 20);
					break;
				}
			}

			// With no matching device the first device is used; an empty device list makes this
			// index throw.
			if (webCamTexture == null) {
				webCamDevice = WebCamTexture.devices [0];
				webCamTexture = new WebCamTexture (webCamDevice.name, cameraWidth, cameraHeight, 20);
			}

			webCamTexture.Play ();

			// Before the camera starts delivering, Unity reports a size of 16 or less, so the loop
			// waits for a real frame before reading the dimensions.
			while (!webCamTexture.didUpdateThisFrame || webCamTexture.width <= 16) {
				webCamTexture.GetPixels32 ();
				yield return new WaitForEndOfFrame ();
			}

			cameraWidth = webCamTexture.width;
			cameraHeight = webCamTexture.height;
            // Keeps the camera aspect at a fixed working width: 200 wide at 1280x720 gives
            // (int)(200 * 0.5625) = 112 rows.
            cvHeight = (int)(cvWidth * ((float)cameraHeight / cameraWidth));

			// Set up frame information
			currentFrame = new FrameData ();
			previousFrame = new FrameData ();

			currentFrame.rgbaMat = new Mat (cvHeight, cvWidth, CvType.CV_8UC4);
			currentFrame.grayMat = new Mat (cvHeight, cvWidth, CvType.CV_8UC1);
			currentFrame.texture = new Texture2D(cvHeight, cvWidth, TextureFormat.RGBA32, false);
			currentFrame.grayTexture = new Texture2D(cvHeight, cvWidth, TextureFormat.RGBA32, false);

			copyOfWebCamTexture = new Texture2D(cameraWidth, cameraHeight, TextureFormat.RGBA32, false);

			gameObject.GetComponent<Renderer> ().material.mainTexture = webCamTexture;

			updateLayout ();

			screenOrientation = Screen.orientation;

			// No yield follows, so CVLoop cannot run before minFaceSize and currentScale below are
			// set.
			initDone = true;

			// Determine min rect (for face tracking)
			var largerSide = Mathf.Max(cvHeight, cvWidth);
			// An empty maxFaceSize means no upper bound for detectMultiScale; minFaceSize is a
			// quarter of the larger side, so 50x50 at a working size of 200x112.
			maxFaceSize = new Size ();
			minFaceSize = new Size (
				largerSide * 0.25,
				largerSide * 0.25
			);

			// Converts camera pixels to working pixels: 200 / 1280 = 0.15625.
			currentScale = (float)cvWidth / webCamTexture.width;

			yield break;
		}

		private void updateLayout()
		{   //  Set the texture so that it is unmirrored and faces upwards.
			gameObject.transform.localRotation = Quaternion.identity;
			// The quad is sized in camera pixels, so setting the orthographic size to half the
			// image height below fits the image to the view height.
			gameObject.transform.localScale = new Vector3(webCamTexture.width, webCamTexture.height, 1);

			Vector3 pos = gameObject.transform.localPosition;
			pos.z = 1000f;

			gameObject.transform.localPosition = pos;

			if (webCamTexture.videoRotationAngle == 90 || webCamTexture.videoRotationAngle == 270) {
				gameObject.transform.eulerAngles = new Vector3(0, 0, -90);
			}

			// For the front camera at 90 or 270 degrees, the y scale is negated unless the feed
			// already reports vertical mirroring, and the z turn is +90 instead.
			if (shouldUseFrontFacing) {
				if (webCamTexture.videoRotationAngle == 90 || webCamTexture.videoRotationAngle == 270) {
					float mirrorFactor = webCamTexture.videoVerticallyMirrored ? -1 : 1;
					gameObject.transform.localScale = new Vector3(
						webCamTexture.width,
						-webCamTexture.height * mirrorFactor,
						1
					);
					gameObject.transform.eulerAngles = new Vector3(0, 0, 90);
				}
			}

			// adjust orthographic camera size
			float height = 0;
			float width = 0;

			// When rotated, the quad's x scale is the on-screen height: 1280x720 at 90 degrees
			// gives an orthographic size of 640.
			if (webCamTexture.videoRotationAngle == 90 || webCamTexture.videoRotationAngle == 270) {
				width = gameObject.transform.localScale.y;
				height = gameObject.transform.localScale.x;
			} else if (webCamTexture.videoRotationAngle == 0 || webCamTexture.videoRotationAngle == 180) {
				width = gameObject.transform.localScale.x;
				height = gameObject.transform.localScale.y;
			}

			Camera.main.orthographicSize = height / 2;
		}

		/// <summary>
		/// Also re-runs updateLayout when the screen orientation changes. Returns true only after
		/// init, for a camera larger than 16 px, on a frame with new data.
		/// </summary>
		private bool IsCVCameraInitialized () {
			if (!initDone) {
				return false;
			}

			if (screenOrientation != Screen.orientation) {
				screenOrientation = Screen.orientation;
				updateLayout();
			}

			if (webCamTexture == null || webCamTexture.width <= 16 || webCamTexture.height <= 16) {
				return false;
			}

			if (!webCamTexture.didUpdateThisFrame) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Flip code 1 mirrors around the vertical axis, 0 around the horizontal axis, and -1 flips
		/// both. The front camera flips horizontally at 0 or 270 degrees and vertically otherwise;
		/// the back camera flips both ways at 180 or 270.
		/// </summary>
		static void FixMatOrientation(Mat mat, bool isFrontFacingCamera, int cameraAngle)
		{
			if (isFrontFacingCamera)
			{
				Core.flip(mat, mat, (cameraAngle == 0 || cameraAngle == 270 ? 1 : 0));
			}
			else if (cameraAngle == 180 || cameraAngle == 270)
			{
				Core.flip(mat, mat, -1);
			}
		}

		private void CopyTextures (Task t = null) {
			copyOfWebCamTexture.SetPixels32(webCamTexture.GetPixels32());
			copyOfWebCamTexture.Apply ();
		}

		/// <summary>
		/// Destroys the previous frame's scaled texture, then CopyAndScale writes a cvWidth by
		/// cvHeight copy of the snapshot through the ref argument.
		/// </summary>
		private void ResizeTextures (Task t = null) {
			if (currentFrame.texture != null) {
				UnityEngine.Object.Destroy (currentFrame.texture);
			}

			Adjust.CopyAndScale (ref copyOfWebCamTexture, ref currentFrame.texture, cvWidth, cvHeight, false);
		}

		private void ConvertTexturesToMat (Task t = null) {
			Utils.fastTexture2DToMat (currentFrame.texture, currentFrame.rgbaMat); 
		}

		/// <summary>
		/// The transpose swaps rows and columns, so detection and tracking see grayMat as cvWidth
		/// rows by cvHeight columns.
		/// </summary>
		private void PrepareMats (Task t = null) {
			Imgproc.cvtColor (currentFrame.rgbaMat, currentFrame.grayMat, Imgproc.COLOR_RGBA2GRAY);
			Imgproc.equalizeHist (currentFrame.grayMat, currentFrame.grayMat);
		
			Core.transpose(currentFrame.grayMat, currentFrame.grayMat);
		}

		/// <summary>
		/// Searches in 5% scale steps within the PrepareCV size limits and keeps only the first
		/// rectangle; facePosition is null when none is found.
		/// </summary>
		private void DetectFaces (Task t = null) {
			cascade.detectMultiScale (currentFrame.grayMat, faces, 1.05, 6, 7, minFaceSize, maxFaceSize);

			currentFrame.hasFace = faces.rows() > 0;
			currentFrame.facePosition = currentFrame.hasFace ? faces.toList () [0] : null; 
		}

		/// <summary>
		/// A new detection restarts the tracker from that rectangle; without one the tracker is
		/// left untouched for TrackFace.
		/// </summary>
		private void AddPoints (Task t = null) {
			if (currentFrame.hasFace) {
				faceTracker.reset ();
				faceTracker.addPoints (new MatOfRect(currentFrame.facePosition));
			}
		}

		private void TrackFace (Task t = null) {
			lastTrackStatus = NextNorbenoApp.faceTracker.track (currentFrame.grayMat, faceTrackerParams);		
		}

		/// <summary>
		/// Reallocates only when the array is null or a different length; with scale 0.15625, x 100
		/// becomes 640.
		/// </summary>
		static void RescalePoints (Point[] originalPoints, float scale, ref Point[] scaledPoints) {
			if (scaledPoints == null || scaledPoints.Length != originalPoints.Length) {
				scaledPoints = new Point[originalPoints.Length];
			}

			for (int i = 0; i < originalPoints.Length; i++) {
				var original = originalPoints [i];
				scaledPoints [i] = new Point (
					original.x / scale,
					original.y / scale
				);
			}
		}

		private void UpdateMaskPosition (Task t = null) {	
			if (lastTrackStatus && NextNorbenoApp.faceTracker.getPoints().Count > 0) {
			}
		}

		/// <summary>
		/// cameraAngle is read once here, so a rotation change later does not change the flip
		/// applied by FixMatOrientation.
		/// </summary>
		private IEnumerator CVLoop () {
			while (!IsCVCameraInitialized()) {
				yield return new WaitForEndOfFrame ();
			}

			while (cascade == null || NextNorbenoApp.faceTracker == null) {
				yield return new WaitForEndOfFrame ();
			}

			if (threadPool == null) {
				threadPool = new ThreadPool ();
				threadPool.maxThreads = 1;
			}

			CVPhase currentPhase = CVPhase.CopyTextures;
			int cameraAngle = this.webCamTexture.videoRotationAngle;
			isCVLoopStopped = false;
			stopCVLoop = false;

			NextNorbenoApp.faceTracker.reset ();
	
			while (!stopCVLoop) {
				if (currentPhase == CVPhase.CopyTextures) {
					
					if (webCamTexture.didUpdateThisFrame) {
						CopyTextures ();
						ResizeTextures ();
						ConvertTexturesToMat ();

						currentPhase = CVPhase.DetectFaces;
					}
				} else if (currentPhase == CVPhase.DetectFaces) {
					// Set before Task.Run, so the following frames idle until the continuation
					// resets the phase.
					currentPhase = CVPhase.WaitingForDetection;

					// The RGBA Mat is flipped before the gray image is derived from it, and
					// detection runs before seeding and tracking.
					Task.Run(() => {
						FixMatOrientation(currentFrame.rgbaMat, shouldUseFrontFacing, cameraAngle);
						PrepareMats ();
						DetectFaces ();
						AddPoints ();
						TrackFace ();
					}, threadPool).ContinueInMainThreadWith((task) => {
						UpdateMaskPosition();
						currentPhase = CVPhase.CopyTextures;
					});
				}

				yield return 0;
			}

			isCVLoopStopped = true;
		}

		/// <summary>
		/// CVLoop sees the flag on its next iteration, exits and sets isCVLoopStopped.
		/// </summary>
		void OnDisable () {
			stopCVLoop = true;
			if (webCamTexture != null) {
				webCamTexture.Stop ();
			}
		}
    }
}
