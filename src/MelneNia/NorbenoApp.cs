/*
 * Runs a live camera AR view that pins a character mask to the user's face and lets the user
 * switch characters and trigger animations. init opens a WebCamTexture. ARLoop then copies each
 * new frame into a downscaled OpenCV mat and, on a one-thread pool, orients it, detects a face
 * with a cascade, seeds and runs the face tracker, and rescales the landmarks to camera pixels. A
 * main-thread continuation then updates the current character's mask. A ScrollSnap page change
 * destroys the character holder and, half a second later, loads the selected button's name as an
 * additive scene. FixedUpdate polls a gesture recognizer and plays an animation after repeated
 * confirmations, unless a sudden face jump has locked gestures out.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Collections;
using DG.Tweening;
using U3D.Threading;
using U3D.Threading.Tasks;

using UnityEngine.SceneManagement;

using OpenCVForUnity;

using VacuumShaders.TextureAdjustments;
using MelneNia.Masks;
using Fabric.Answers;
using Fabric.Crashlytics;
namespace MelneNia {
    public class NorbenoApp : MonoBehaviour {
        /// <summary>
        /// Seconds that tracking may go on succeeding with no cascade detection before
        /// UpdateMaskPosition destroys the mask; tracker-only frames keep the mask up until then.
        /// </summary>
        const float REMOVE_MASK_DELAY = 5;

        /// <summary>
        /// States of ARLoop's cycle: grab a frame on the main thread, hand detection to the worker,
        /// then wait until the main-thread continuation returns the loop to CopyTextures.
        /// </summary>
        private enum ARPhase
        {
            CopyTextures,
            DetectFaces,
            WaitingForDetection,
            UpdateMasks
        }

        public RawImage CVTexture;
        /// <summary>
        /// IsShowingCVCamera is the debug view's actual state; DebugOperations compares it with the
        /// requested ShowCVCamera so the view is shown or hidden only on a change.
        /// </summary>
        private static bool IsShowingCVCamera;
        public static bool ShowCVCamera = false;
        public static float CVScale = 0.75f;
        /// <summary>
        /// Two buffers swapped at the end of each debug frame, so the previous frame's mats and
        /// features stay available next to the current ones.
        /// </summary>
        private FrameData faceFrameData, prevFaceFrameData;
        private bool drawDebug = false;
        private bool calcOpticalFlow = false;

        /// <summary>
        /// Eye feature statistics, computed in FindLeftEye only while drawDebug is on, cleared by
        /// ResetSum and announced through SROptions property notifications.
        /// </summary>
        public static float AverageY = 0;
        public static int NumberOfReads = 0;
        public static float SumY = 0;
        public static float StdDevY = 0;
        public static float VarianceY = 0;
        public static float StdDev2Y = 0;

        private ICharacterMask _currentCharacter;
        /// <summary>
        /// On a real change the tracker is reset so the new mask starts from fresh detection, and
        /// the old mask is destroyed, deactivated and logged as exited. Assigning the same value
        /// again still refreshes the label.
        /// </summary>
        public ICharacterMask CurrentCharacter {
            get {
                return _currentCharacter;
            }
            set {
                if (_currentCharacter != value) {
                    if (faceTracker != null) {
                        faceTracker.reset();
                    }

                    if (_currentCharacter != null) {
                        _currentCharacter.DestroyMask();
                        _currentCharacter.Active = false;
                        
                        Tracker.TrackMaskExit(_currentCharacter);
                    }
                }

                // The enter event is sent only for a non-null value that differs from the old one,
                // so setting null logs an exit with no enter.
                if (value != null && _currentCharacter != value) {
                    Tracker.TrackMaskEnter(value);
                }

                _currentCharacter = value;
                LabelName.text = _currentCharacter == null ? string.Empty : _currentCharacter.Name();
            }
        }

        /// <summary>
        /// Recording state lives on the shutter button; page changes, TOS and animations are
        /// refused while it is true.
        /// </summary>
        private bool IsRecording {
            get {
                return shutterButton.IsRecording;
            }
        }

        /// <summary>
        /// The request is ignored while recording or animating, and for the page already shown.
        /// Each picture's alpha is set: 1 for the selected page and 0.5 for the rest.
        /// </summary>
        public void OnPageChanged(int page) {
            if (IsRecording || isAnimating) {
                return;
            }

            if (_currentPage == page) {
                return;
            }

            Button selectedCharacter = null;

            for (var i = 0; i < _characterPictures.Count; i++) {
                _characterPictures[i].image.color = new Color(
                    _characterPictures[i].image.color.r,
                    _characterPictures[i].image.color.g,
                    _characterPictures[i].image.color.b,

                    i == page ? 1 : 0.5f
                );

                if (i == page) {
                    selectedCharacter = _characterPictures[i];
                }
            }

            // A button whose GameObject name isn't "Button" is treated as a scene name. Cancelling
            // the pending Invoke means rapid swipes load only the last page. For example, swiping
            // to page 3 and then to page 4 within 0.5 s loads only page 4's scene.
            if (selectedCharacter != null && selectedCharacter.name != "Button") {
                CancelInvoke("LoadCharacter");
                SceneToOpen = selectedCharacter.name;

                StartCoroutine(DisposeCurrentCharacter());
                Invoke("LoadCharacter", 0.5f);
            }

            // The page is saved even when no character button matched, and Start restores it from
            // the same "Page" key.
            PlayerPrefs.SetInt("Page", page);
            PlayerPrefs.Save();
            _currentPage = page;

            LabelName.text = string.Empty;
        }

        /// <summary>
        /// Fired by Invoke by name, so it reads SceneToOpen when the delay expires, not when the
        /// page changed.
        /// </summary>
        private void LoadCharacter() {
            StartCoroutine(PerformLoadCharacter(SceneToOpen));
        }

        /// <summary>
        /// Has no yield before it ends, so StartCoroutine runs it to completion at once. Unity's
        /// Destroy itself takes effect at the end of the frame.
        /// </summary>
        IEnumerator DisposeCurrentCharacter() {
            if (CurrentCharacterHolder != null) {
                Destroy(CurrentCharacterHolder);
                CurrentCharacterHolder = null;
            }
            yield break;
        }

        /// <summary>
        /// The holder is destroyed again in case a new one appeared during the 0.5 s delay. The
        /// additive load keeps the AR scene alive beside the character scene.
        /// </summary>
        IEnumerator PerformLoadCharacter(string characterName) {
            TimeMeasurement.StartTimer(TimeMeasurement.Clock.SwitchCharacter);

            if (CurrentCharacterHolder != null) {
                Destroy(CurrentCharacterHolder);
                CurrentCharacterHolder = null;
            }

            float loadTime = Time.realtimeSinceStartup;
            AsyncOperation load = SceneManager.LoadSceneAsync(characterName, LoadSceneMode.Additive);
            // Yielding a bool is not a yield instruction, so Unity just resumes next frame; this
            // polls isDone once per frame.
            while (!load.isDone) { yield return load.isDone; }
            // realtimeSinceStartup ignores timeScale, so loadTime is wall-clock seconds spent
            // loading and is logged with the scene name.
            loadTime = Time.realtimeSinceStartup - loadTime;

            var attributes = new Dictionary<string, object>();
            attributes.Add("Tempo", loadTime); attributes.Add("Personagem", characterName);
            Answers.LogCustom("Carregando personagem", attributes);
            TimeMeasurement.StopTimer(TimeMeasurement.Clock.SwitchCharacter);
        }

        [SerializeField]
        private Transform _logoHeader;

        private bool IsUserCameraInitialized {
            get {
                return WebCamUtils.Instance.IsUserCameraInitialized;
            }
        }

        private int _initialPage;
        private int _currentPage;

        [SerializeField]
        private GameObject characterList;
        private List<Button> _characterPictures;

        public ShutterButton shutterButton;

        public RectTransform animationButton;
        [SerializeField]
        private RectTransform TOSButton;

        /// <summary>
        /// ARLoop does no AR work while this is null; page changes destroy it before loading the
        /// next character.
        /// </summary>
        public MonoBehaviour CurrentCharacterHolder;

        public Text LabelName;

        public ScrollSnap ScrollSnap;

        private string SceneToOpen;

        void Start() {
            TimeMeasurement.StopTimer(TimeMeasurement.Clock.NorbenoApp);
            // Stops the shared WebCamUtils camera if it runs, before StartAR's init opens this
            // component's own WebCamTexture.
            if (WebCamUtils.Instance.IsUserCameraInitialized) {
                WebCamUtils.Instance.StopCamera();
            }

            _initialPage = PlayerPrefs.GetInt("Page");
            // Starts at -1 so the first OnPageChanged passes the same-page check even when the
            // saved page is 0.
            _currentPage = -1;

            _characterPictures = characterList.GetComponentsInChildren<Button>().ToList();
            // Provisional; updateLayout later sets orthographicSize to half the camera quad's
            // displayed height.
            Camera.main.orthographicSize = Screen.width;
	
            ScrollSnap.onPageChange += OnPageChanged;
            // The saved page is applied through ScrollSnap.ChangePage after a 0.2 second delay.
            StartCoroutine("ChangePage");

            StartCoroutine("StartAR");
        }

        private IEnumerator ChangePage() {
            yield return new WaitForSeconds(.2f);
            ScrollSnap.ChangePage(_initialPage);
        }

        /// <summary>
        /// Moves relative to the current page, e.g. offset -1 from page 3 asks ScrollSnap for page
        /// 2.
        /// </summary>
        public void ChangeCharacter(int offset) {
            if (IsRecording || isAnimating) {
                return;
            }

            ScrollSnap.ChangePage(_currentPage + offset);
        }

        public void OpenTOS() {
            if (IsRecording || isAnimating) {
                return;
            }

            Debug.Log("Opening TOS");
            // Single-mode load replaces every open scene, including any additively loaded
            // character.
            SceneManager.LoadScene("AlternateTOS");
            Tracker.TrackGameExit();
        }

        public void OnFastChangeButtonTapped(int position) {
            if (IsRecording || isAnimating) {
                return;
            }

            Debug.LogFormat("Jumping to : {0}", position);
            ScrollSnap.ChangePage(position);
        }

        public void Update() {}

        /* VVVVVVVV AR STUFF VVVVVVVV */

        static FaceTracker faceTracker;
        FaceTrackerParams faceTrackerParams;

        Point[] oldPoints = null;
        private OpenCVForUnity.Rect LastFacePosition = null;
        private float GesturesAreDisabledUntil = -1;

        static EyeRecognizer recognizer;
        SimplePositioner positioner = new SimplePositioner();

        /// <summary>
        /// Debug-only path, called from the main-thread continuation after a detection. It reads
        /// the newest detection, snapshots the working mats into the current buffer, draws on the
        /// copy and shows it on CVTexture.
        /// </summary>
        private void UpdateFaceData() {
            faceFrameData.hasFace = faces.rows() > 0;
            if (faceFrameData.hasFace) {
                // Only the first detected rectangle is kept, matching DetectFaces, which also uses
                // the first face.
                faceFrameData.facePosition = faces.toList()[0];
            }

            // This buffer's mats are from two frames ago, and nothing reads them any more.
            if (faceFrameData.rgbaMat != null) {
                faceFrameData.rgbaMat.Dispose();
                faceFrameData.grayMat.Dispose();
            }
            // Clones keep the buffer's image fixed while the worker thread rewrites rgbaMat and
            // grayMat for the next frame.
            faceFrameData.rgbaMat = rgbaMat.clone();
            faceFrameData.grayMat = grayMat.clone();

            // PrepareTransposes only grayMat, where the face coordinates come from, so the colour
            // copy is transposed here to line up. A 320x180 mat becomes 180 wide by 320 tall.
            Core.transpose(faceFrameData.rgbaMat, faceFrameData.rgbaMat);
            if (faceFrameData.facePosition != null) {
                var r = faceFrameData.facePosition;
                Core.rectangle(faceFrameData.rgbaMat, r.tl(), r.br(), new Scalar(255f, 255f, 0f, 255f), 2);
            }

            // Update face and optical flow
            Debug.Log("Feature Detection Start");
            DoFeatureDetection(faceFrameData, prevFaceFrameData);

            // A new Texture2D is created on each debug frame, in place of this buffer's old one; it
            // shows the transposed image, height by width.
            Destroy(this.faceFrameData.texture);
            this.faceFrameData.texture = new Texture2D(cvHeight, cvWidth, TextureFormat.ARGB32, false);
            Utils.fastMatToTexture2D(this.faceFrameData.rgbaMat, this.faceFrameData.texture);

            CVTexture.texture = this.faceFrameData.texture;
            CVTexture.SetNativeSize();

            // Interchange buffers
            var temp = faceFrameData;
            faceFrameData = prevFaceFrameData;
            prevFaceFrameData = temp;
            Debug.Log("Update ended");
        }

        /// <summary>
        /// Passes the first tracked face's landmarks, or null when the tracker holds no face.
        /// </summary>
        private void DoFeatureDetection(FrameData current, FrameData previous) {
            if (faceTracker.getPoints().Count > 0) {
                FindLeftEye(faceTracker.getPoints()[0], current, previous);
            } else {
                FindLeftEye(null, current, previous);
            }
        }

        private void FindMouth(Point[] points, FrameData current, FrameData previous) {
            var hasPoints = points != null;

            // Initialize Mats for Optical Flow
            if (current.errors == null) {
                current.errors = new MatOfFloat();
                current.status = new MatOfByte();

                previous.errors = current.errors;
                previous.status = current.status;
            }

            if (current.features == null) {
                current.features = new MatOfPoint2f(new Point());
            }

            if (previous.features == null) {
                previous.features = new MatOfPoint2f(new Point());
            }

            if (hasPoints && !calcOpticalFlow) {
                Debug.Log("Feature Detection with points");

                // Instantiate Mouth Rectangle
                Point bottomLeftLandmark = points[40];
                Point topRightLandmark = points[42];

                var mouthBottomLeft = new Point(bottomLeftLandmark.x, bottomLeftLandmark.y);
                var mouthTopRight = new Point(topRightLandmark.x, cvHeight - topRightLandmark.y);
                
                if (drawDebug) {
                    Core.rectangle(current.rgbaMat, mouthBottomLeft, mouthTopRight, new Scalar(255, 0, 255, 0), 1);
                }

                var maskMouth = new Mat(current.grayMat.size(), CvType.CV_8UC1);
                maskMouth.setTo(new Scalar(0));
                Core.rectangle(maskMouth, mouthBottomLeft, mouthTopRight, new Scalar(255), -1);

                if (current.hasFace) {
                    var newMouths = new MatOfPoint();
                    Imgproc.goodFeaturesToTrack(current.grayMat, newMouths, 20, 0.05, 3, maskMouth, 3, false, 0.04);

                    if (drawDebug) {
                        if (newMouths.rows() > 0) {
                            var pixels = newMouths.toArray();
                            var col = new Scalar(255, 0, 255, 255);
                            foreach (var p in pixels) {
                                Core.circle(current.rgbaMat, p, 2, col, -2);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the running eye statistics and notifies SROptions so the shown average refreshes.
        /// </summary>
        public static void ResetSum() {
            StdDevY = 0;
            VarianceY = 0;
            AverageY = 0;
            NumberOfReads = 0;
            SumY = 0;

            SROptions.Current.OnPropertyChanged("Average");
        }

        /// <summary>
        /// Finds corner features in a square around landmark 31 and, in debug mode, computes the
        /// spread of their vertical offsets.
        /// </summary>
        private void FindLeftEye(Point[] points, FrameData current, FrameData previous) {
            var hasPoints = points != null;

            // Initialize Mats for Optical Flow
            if (current.errors == null) {
                current.errors = new MatOfFloat();
                current.status = new MatOfByte();

                previous.errors = current.errors;
                previous.status = current.status;
            }

            // A one-point MatOfPoint2f is created only so that features.type() exists for the
            // convertTo calls below.
            if (current.features == null) {
                current.features = new MatOfPoint2f(new Point());
            }

            if (previous.features == null) {
                previous.features = new MatOfPoint2f(new Point());
            }

            if (hasPoints && !calcOpticalFlow) {
                Debug.Log("Feature Detection with points");

                // Eye search rectangle
                Point eyeCentre = points[31];

                // The box's half-side is twice the distance between landmarks 31 and 29. With
                // centre (100,80) and distance 6, the box runs from (88,68) to (112,92).
                int eyeX = (int) eyeCentre.x,
                    eyeY = (int) eyeCentre.y;

                var width = (int)points.Distance(31, 29);
                var eyeBoxTopLeft = new Point(eyeX- 2 * width, eyeY- 2 * width);
                var eyeBoxBottomRight = new Point(eyeX + 2 * width, eyeY + 2 * width);
                
                if (drawDebug) {
                    Core.rectangle(current.rgbaMat, eyeBoxTopLeft, eyeBoxBottomRight, new Scalar(255, 0, 255, 0), 1);
                }

                // Zero mask with the box filled (thickness -1) in 255, so goodFeaturesToTrack only
                // searches inside the box.
                var maskEye = new Mat(current.grayMat.size(), CvType.CV_8UC1);
                maskEye.setTo(new Scalar(0));
                Core.rectangle(maskEye, eyeBoxTopLeft, eyeBoxBottomRight, new Scalar(255), -1);

                if (current.hasFace) {
                    var eyeFeatures = new MatOfPoint();
                    // Up to 20 corners, quality level 0.05 of the strongest, at least 3 pixels
                    // apart, with a block size of 3 and the minimum-eigenvalue detector.
                    Imgproc.goodFeaturesToTrack(current.grayMat, eyeFeatures, 20, 0.05, 3, maskEye, 3, false, 0.04);

                    Debug.LogFormat("Before Conversion = ", CvType.typeToString(current.features.type()));
                    // Both buffers get the same float features, so the next frame has starting
                    // points for optical flow.
                    eyeFeatures.convertTo(current.features, current.features.type());
                    eyeFeatures.convertTo(previous.features, previous.features.type());

                    Debug.LogFormat("After Conversion = ", CvType.typeToString(current.features.type()));

                    float delta = 0f;
                    float eyeBoxMiddle = (float)(eyeBoxTopLeft.y + eyeBoxBottomRight.y) / 2;

                    if (drawDebug) {
                        if (eyeFeatures.rows() > 0) {
                            var pixels = eyeFeatures.toArray();
                            var col = new Scalar(255, 0, 255, 255);
                            foreach (var p in pixels) {
                                Core.circle(current.rgbaMat, p, 2, col, -2);
                                // delta sums each feature's vertical offset from the box middle,
                                // positive below it in image coordinates.
                                delta += (float)(p.y - eyeBoxMiddle);
                            }

                            SumY  += delta;
                            NumberOfReads += eyeFeatures.rows();

                            if (NumberOfReads == 0) {
                                AverageY = 0;
                            } else {
                                // AverageY is this frame's mean offset. For offsets 2, 4 and 6,
                                // delta is 12 and AverageY is 4.
                                AverageY = delta / eyeFeatures.rows();
                            }

                            var calculatedMean = AverageY;
                            var sumDev = 0f;
                            foreach (var p in pixels) {
                                float dif = (float)(p.y - eyeBoxMiddle) - calculatedMean;
                                sumDev += dif * dif;
                            }

                            // Sample variance divides by n-1. One feature gives 0, and offsets 2,
                            // 4 and 6 give (4+0+4)/2 = 4, so StdDevY is 2.
                            if (eyeFeatures.rows() == 1) {
                                sumDev = 0;
                            } else {
                                sumDev /= (eyeFeatures.rows()- 1);
                            }

                            var calculatedStdDev = Mathf.Sqrt(sumDev);
                            StdDevY = calculatedStdDev;
                            VarianceY = sumDev;

                            if (calculatedMean != 0) {
                                // Coefficient of variation in percent, e.g. 100 * 2 / 4 = 50; a
                                // zero mean yields 0 instead of dividing.
                                StdDev2Y = 100 * (StdDevY / calculatedMean);
                            } else {
                                StdDev2Y = 0;
                            }

                            SROptions.Current.OnPropertyChanged("Mean");
                            SROptions.Current.OnPropertyChanged("StdDev");
                            SROptions.Current.OnPropertyChanged("Variance");
                            SROptions.Current.OnPropertyChanged("% StdDev");
                        }
                    }

                    calcOpticalFlow = false;
                }
            } else if (calcOpticalFlow && !current.hasFace) {
                Debug.LogFormat("Optical: {0}, {1}, {2}, {3}", previous.grayMat != null, previous.features != null, current.features != null, current.grayMat != null);
                if (previous.grayMat != null && previous.features != null && current.features != null && current.grayMat != null) {
                    Debug.Log("Calc Optical");
                    try {
                        Video.calcOpticalFlowPyrLK(previous.grayMat, current.grayMat, previous.features, current.features, current.status, current.errors);

                        Debug.LogFormat("features: {0}, prev: {1}", current.features.rows(), previous.features.rows());
                        if (drawDebug) {
                            if (current.features.rows() > 0) {
                                Debug.Log("Drawing feature points (without face)");
                                MatOfPoint newFeatures = new MatOfPoint(new Point());
                                current.features.convertTo(newFeatures, newFeatures.type());
                                var pixels = newFeatures.toArray();
                                var col = new Scalar(255, 0, 0, 255);
                                foreach (var p in pixels) {
                                    Core.circle(current.rgbaMat, p, 2, col, -1);
                                }
                                Debug.Log("feature points without face drawn");
                            }
                        }
                    } catch(Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        private void ShowDebugCVCamera() {
            // drawDebug makes FindLeftEye draw features and compute the eye statistics while the
            // view is visible.
            IsShowingCVCamera = true;
            drawDebug = true;
            CVTexture.gameObject.SetActive(true);
            CVTexture.transform.ScaleTo(new Vector3(CVScale, CVScale, CVScale));
        }

        private void UpdateCVCamera() {
            // The tracker and cascade must already be loaded, since UpdateFaceData reads tracker
            // points and detection results.
            if (faceTracker == null || cascade == null) {
                return;
            }

            if (!IsShowingCVCamera) {
                ShowDebugCVCamera();
            }

            UpdateFaceData();
        }

        private void HideCVCamera() {
            IsShowingCVCamera = false;
            drawDebug = false;
            CVTexture.gameObject.SetActive(false);
        }

        /// <summary>
        /// Runs after each detection on the main thread. It shows and updates the view while
        /// ShowCVCamera is set, and hides it once when the flag is cleared.
        /// </summary>
        public void DebugOperations() {
            if (ShowCVCamera) {
                UpdateCVCamera();
            } else if (IsShowingCVCamera) {
                HideCVCamera();
            }
        }

        /* METHODS Need to run on Unity's thread */
        public static void LoadTracker() {
            // Static fields, so the tracker model, face cascade and eye recognizer are loaded only
            // once and shared by every instance.
            if(faceTracker == null) {
                string modelFilepath = Utils.getFilePath("tracker_model.json");
                string cascadeFilepath = Utils.getFilePath("lbpcascade_frontalface.xml");

                var fcs = new FaceTracker(modelFilepath);
                var cascade = new CascadeClassifier(cascadeFilepath);            

                faceTracker = fcs;
                NorbenoApp.cascade = cascade;
            }

            if(recognizer == null) {
                recognizer = new EyeRecognizer();

                recognizer.Prepare();
            }
        }

        private void StartAR() {
            // Loads the tracker first, so the worker code finds faceTracker and cascade set. init
            // and ARLoop start together, and ARLoop waits until init sets initDone.
            LoadTracker();

            var scale = new List<Size> {
                new Size(44, 44), new Size(22, 22), new Size(11, 11)
            };

            faceTrackerParams = new FaceTrackerParams(
                true, 25, 0.1, scale
            );

            StartCoroutine( init() );
            StartCoroutine( ARLoop() );
        }

        WebCamTexture webCamTexture;
        WebCamDevice webCamDevice;
        Color32[] colors;

        public bool shouldUseFrontFacing = false;

        /// <summary>
        /// Defaults only; init requests 1280x720 and then replaces these with the size the camera
        /// reports.
        /// </summary>
        int cameraWidth = 720;
        int cameraHeight = 1280;

        /// <summary>
        /// Replaced in init with 320 and the height that keeps the camera's aspect ratio.
        /// </summary>
        int cvWidth = 200;
        int cvHeight = 4;

        Mat rgbaMat, grayMat;
        Texture2D texture;
        static CascadeClassifier cascade;
        MatOfRect faces;
        bool initDone = false;
        ScreenOrientation screenOrientation = ScreenOrientation.Unknown;

        /// <summary>
        /// On a rerun, as after a camera switch, it resets the tracker, stops and destroys the old
        /// texture and disposes the mats. Clearing initDone keeps ARLoop waiting until the new
        /// camera is ready.
        /// </summary>
        private IEnumerator init() {
            Tracker.TrackGame();
            if (webCamTexture != null) {
                // Ensure we reset the tracker
                if (faceTracker != null) {
                    faceTracker.reset();
                }

                webCamTexture.Stop();
                Destroy(webCamTexture);
                initDone = false;

                rgbaMat.Dispose();
                grayMat.Dispose();
            }

            // Thanks http://answers.unity3d.com/questions/992132/webcamtexture-correct-resolution.html
            // The device doesn't wait for stop to change cameras
            cameraWidth = 1280;
            cameraHeight = 720;

            // Takes the first device whose facing matches shouldUseFrontFacing. The fallback reads
            // devices[0], so at least one camera must exist.
            for (int cameraIndex = 0; cameraIndex < WebCamTexture.devices.Length; cameraIndex++) {
                if (WebCamTexture.devices[cameraIndex].isFrontFacing == shouldUseFrontFacing) {
                    webCamDevice = WebCamTexture.devices[cameraIndex];
                    webCamTexture = new WebCamTexture(webCamDevice.name, cameraWidth, cameraHeight, 20);

                    break;
                }
            }

            if (webCamTexture == null) {
                webCamDevice = WebCamTexture.devices[0];
                webCamTexture = new WebCamTexture(webCamDevice.name, cameraWidth, cameraHeight, 20);
            }

            // Starts the camera
            webCamTexture.Play();

            // Waits for the first real frame, because a WebCamTexture reports a placeholder size
            // until frames arrive.
            while (true) {
                if (webCamTexture.didUpdateThisFrame) {
                    if (webCamDevice.isFrontFacing) {
                        Tracker.TrackFrontalCamera();
                    } else {
                        Tracker.TrackBackCamera();
                    }

                    cameraWidth = webCamTexture.width;
                    cameraHeight = webCamTexture.height;

                    cvWidth = 320;
                    // Keeps the camera aspect: 1280x720 gives 320 * 720 / 1280 = 180.
                    cvHeight = (int)(cvWidth * ((float)cameraHeight / cameraWidth));


                    Crashlytics.Log(string.Format("Screen: {0}x{1}\nCamera: {2}x{3}\nOpenCV: {4}x{5}", Screen.width, Screen.height, cameraWidth, cameraHeight, cvWidth, cvHeight));
                    Debug.LogFormat("Screen: {0}x{1}\nCamera: {2}x{3}\nOpenCV: {4}x{5}", Screen.width, Screen.height, cameraWidth, cameraHeight, cvWidth, cvHeight);

                    // Mats are cvHeight rows by cvWidth columns; copyOfWebCamTexture holds the
                    // full-resolution frame for the downscale.
                    rgbaMat = new Mat(cvHeight, cvWidth, CvType.CV_8UC4);
                    grayMat = new Mat(cvHeight, cvWidth, CvType.CV_8UC1);
                    texture = new Texture2D(cvHeight, cvWidth, TextureFormat.RGBA32, false);
                    copyOfWebCamTexture = new Texture2D(cameraWidth, cameraHeight, TextureFormat.RGBA32, false);

                    gameObject.GetComponent<Renderer>().material.mainTexture = webCamTexture;

                    updateLayout();

                    faces = new MatOfRect();

                    screenOrientation = Screen.orientation;

                    initDone = true;
                    // The minimum face size is a quarter of the larger side of the OpenCV image,
                    // 320 * 0.25 = 80 for a 320x180 image.
                    int largerSide = Mathf.Max(cvHeight, cvWidth);
                    // An empty maximum size leaves OpenCV's detectMultiScale with no upper bound
                    // on face size.
                    maxFaceSize = new Size();
                    minFaceSize = new Size(largerSide * .25, largerSide * .25);

                    // Ratio of OpenCV width to camera width, e.g. 320 / 1280 = 0.25; RescalePoints
                    // divides by it to return to camera pixels.
                    currentScale =cvWidth / (float) webCamTexture.width;

                    break;
                } else {
                    yield return 0;
                }
            }
        }

        /// <summary>
        /// Sizes the camera quad to the frame in pixels, rotates it for 90 or 270 degree sensors
        /// and flips it for the front camera. It then sets the orthographic camera to show the
        /// quad's full displayed height.
        /// </summary>
        void updateLayout() {
            gameObject.transform.localRotation = Quaternion.identity;

            gameObject.transform.localScale = new Vector3(
				webCamTexture.width,
				webCamTexture.height,
               1);

            //Adjust the camera position to compensate for the changes made to the quad.
            Vector3 newPosition = gameObject.transform.localPosition;
            newPosition.z = 1000;
            gameObject.transform.localPosition = newPosition;

            if(webCamTexture.videoRotationAngle == 90 || webCamTexture.videoRotationAngle == 270) {
                gameObject.transform.eulerAngles = new Vector3(0, 0, -90);
            }

            if (shouldUseFrontFacing) {
                if (webCamTexture.videoRotationAngle == 90 || webCamTexture.videoRotationAngle == 270) {
                    // When the device already reports a vertical mirror, flip is -1 and undoes the
                    // negation below, so the Y scale's final sign depends on both.
                    var flip = webCamTexture.videoVerticallyMirrored ? -1 : 1;

                    gameObject.transform.localScale = new Vector3(
                        webCamTexture.width,
                        -webCamTexture.height * flip,
                        1);
                    gameObject.transform.eulerAngles = new Vector3(0, 0, 90);
                } 
            }

            var scaleVecX = 0f;
            var scaleVecY = 0f;

            // A 90 or 270 degree rotation swaps the axes. A 1280x720 frame shown at 90 degrees is
            // 1280 tall, so orthographicSize becomes 640; at 0 degrees it becomes 360.
            if (webCamTexture.videoRotationAngle == 90 || webCamTexture.videoRotationAngle == 270) {
                scaleVecX = gameObject.transform.localScale.y;
                scaleVecY = gameObject.transform.localScale.x;
            } else if(webCamTexture.videoRotationAngle == 0 || webCamTexture.videoRotationAngle == 180) {
                scaleVecX = gameObject.transform.localScale.x;
                scaleVecY = gameObject.transform.localScale.y;
            }

            Camera.main.orthographicSize = scaleVecY / 2;

            // The TOS button's screen position is turned into world space, and the logo is placed
            // half the button's rect height below it.
            Vector3 pos = Camera.main.ScreenToWorldPoint(TOSButton.transform.position);
            _logoHeader.position = new Vector3(pos.x, pos.y - TOSButton.rect.height / 2, 0);
            _logoHeader.gameObject.SetActive(true);

            float defaultScale = 100;
            _logoHeader.localScale = new Vector3(defaultScale, defaultScale, defaultScale);
        }

        /// <summary>
        /// Checked every frame by ARLoop. It also re-lays out the quad after an orientation change,
        /// and returns true only on frames that bring new camera data.
        /// </summary>
        bool IsARCameraInitialized() {
            if (!initDone) {
                return false;
            }

            if (screenOrientation != Screen.orientation) {
                screenOrientation = Screen.orientation;
                updateLayout();
            }

            // A side of 16 or less is the size a WebCamTexture reports before real frames arrive.
            if (webCamTexture == null || webCamTexture.width <= 16 || webCamTexture.height <= 16) {
                return false;
            }


            if (!webCamTexture.didUpdateThisFrame) {
                return false;
            }

            return true;
        }

        /* MULTITHREAD METHODS */
        // This is a pretty computationally expensive if done in the Update loop, so we move the task here.
        static void FixMatOrientation(
            Mat mat,
            bool isFrontFacingCamera,
            int cameraAngle)
        {
            // OpenCV flip codes: 1 mirrors around the vertical axis, 0 around the horizontal axis,
            // and -1 both, which is a 180 degree turn. The front camera gets code 1 at 0 or 270
            // degrees and 0 otherwise; the back camera is turned only at 180 or 270.
            if(isFrontFacingCamera) {
                // Flips the front facing camera and sets it upright. No flipping is done for the back camera.
                Core.flip( 
                    mat,
                    mat, 
                    (cameraAngle == 0 || cameraAngle == 270) ? 1 : 0);
            } else if (cameraAngle == 180 || cameraAngle == 270){
                // Rotates the back camera's rgbaMat appropriately
                Core.flip(mat, mat, -1);
            }
        }

        void CopyTextures(Task t = null) {
              // Pixel reads go through the Unity API, so ARLoop runs this on the main thread;
              // Apply uploads the copy.
              copyOfWebCamTexture.SetPixels32(webCamTexture.GetPixels32());
              copyOfWebCamTexture.Apply();
        }

        void ResizeTextures(Task t = null) {
            // Reduce image size
            if(texture != null) {
                // The previous downscaled texture is destroyed before CopyAndScale writes the new
                // one into texture by reference.
                Destroy(texture);
            }

            Adjust.CopyAndScale(ref copyOfWebCamTexture, ref texture, cvWidth, cvHeight, false);
        }

        void CopyTextureToMat(Task t = null) {
              // Convert into a Mat
              Utils.fastTexture2DToMat(texture, rgbaMat);
        }

        void PrepareTextures(Task t = null) {
            // Histogram equalisation spreads the grey levels and evens out lighting before cascade
            // detection and tracking.
            Imgproc.cvtColor(rgbaMat, grayMat, Imgproc.COLOR_RGBA2GRAY);
            Imgproc.equalizeHist(grayMat, grayMat);

            //right now, the face is going sideways. Rotate it to make the face vertical.
            Core.transpose(grayMat, grayMat);
        }

        Size minFaceSize;
        Size maxFaceSize;

        /// <summary>
        /// Runs on the worker thread and uses only the first detected face. A jump in the face's
        /// size or position blocks gestures for 2 seconds.
        /// </summary>
        void DetectFaces(Task t, float currentTime) {
            // Scale step 1.05 and 6 neighbours, with the minimum face size set in init and no
            // maximum.
            cascade.detectMultiScale(
                grayMat,
                faces,
                1.05,
                6,
                7,
                minFaceSize,
                maxFaceSize
            );

            if(faces.rows() > 0) {
                List<OpenCVForUnity.Rect> allFaces = faces.toList();
                OpenCVForUnity.Rect currentFace = allFaces[0];
                if(allFaces.Count > 1) {
                    Debug.LogWarningFormat("More than 1 face detected {0}", allFaces.Count);
                }

                // LastFacePosition keeps its value through frames with no detection, so the next
                // detection is compared with the last face seen.
                if(LastFacePosition == null) {
                    LastFacePosition = currentFace;
                } else {
                    var current = (float)currentFace.area();
                    var last = (float)LastFacePosition.area();

                    var ratio = 0f;
                    if (last != 0) {
                        ratio = Mathf.Abs(current / last);
                    }
                    // Area ratio outside 0.8 to 1.2 counts as a jump. A face going from 80x80
                    // (6400) to 95x95 (9025) gives about 1.41. A last area of 0 leaves the ratio
                    // at 0, which also disables gestures.
                    if (ratio < .8 || ratio > 1.2) {
                        Debug.LogFormat("Disabling gestures. {0}", ratio);

                        GesturesAreDisabledUntil = currentTime + 2f;
                    }

                    // Movement threshold is 15% of cvWidth on either axis, 48 pixels when cvWidth
                    // is 320.
                    if(Math.Abs(currentFace.x - LastFacePosition.x) > .15f * cvWidth ||
                       Math.Abs(currentFace.y - LastFacePosition.y) > .15f * cvWidth ){

                        Debug.Log("Disabling gestures. Reason: movement");
                        GesturesAreDisabledUntil = currentTime + 2f;
                    }
                    LastFacePosition = currentFace;
                }
            }
        }

        void AddPoints(Task t = null) {
            // Each frame with a detection resets the tracker and seeds it from the cascade
            // rectangles; frames without one rely on tracking alone.
            if (faces.rows() > 0) {
                faceTracker.reset();
                faceTracker.addPoints(faces);
            }
        }

        bool lastTrackStatus;

        void TrackFace(Task t = null) {
            // Stored for the main-thread continuation, which leaves the mask untouched when
            // tracking failed.
            lastTrackStatus = faceTracker.track(
                grayMat,
                faceTrackerParams
            );
        }

        Texture2D copyOfWebCamTexture;

        ThreadPool threadPool;

        Point[] scaledPoints;

        private float LastTimeHadAFace = -1;
        float currentScale;

        /// <summary>
        /// Both flags are read across frames. stopARLoop asks the loop to finish, and
        /// isARLoopStopped stays true until a loop starts and again after it exits; RestartARLoop
        /// waits on it.
        /// </summary>
        private volatile bool stopARLoop = false;
        private volatile bool isARLoopStopped = true;

        IEnumerator ARLoop() {
            while (!IsARCameraInitialized()) {
                yield return new WaitForEndOfFrame();
            }

            if(threadPool == null) {
                threadPool = new ThreadPool();
                // A single worker thread means at most one detection job runs, and the shared mats
                // and tracker are used without copies.
                threadPool.maxThreads = 1;
            }

            var currentPhase = ARPhase.CopyTextures;
            var cameraAngle = webCamTexture.videoRotationAngle;

            isARLoopStopped = false;
            stopARLoop = false;

            faceTracker.reset();

            // A detection still running on the pool keeps the loop going until its continuation
            // has run, so init never disposes the mats or resets the tracker under it.
            while(!stopARLoop || currentPhase == ARPhase.WaitingForDetection) {
                // Without a loaded character there is nothing to position, so the loop only waits
                // for end of frame.
                if (CurrentCharacterHolder == null) {
                    yield return new WaitForEndOfFrame();
                    continue;
                }

                if(currentPhase == ARPhase.CopyTextures) {
                    // A frame is captured only when the camera delivered a new one, so unchanged
                    // frames are not processed twice.
                    if (webCamTexture.didUpdateThisFrame) {
                        CopyTextures(null);
                        ResizeTextures(null);
                        CopyTextureToMat(null);
                        currentPhase = ARPhase.DetectFaces;
                    }
                } else if(currentPhase == ARPhase.DetectFaces) {
                    // Thread
                    currentPhase = ARPhase.WaitingForDetection;

                    // Time is read here on the main thread and passed in, since the worker can't
                    // call the Unity Time API.
                    float currentTime = Time.fixedTime;

                    Task.Run(() => {
                        IsGrayMatLocked = true;
                        FixMatOrientation(rgbaMat, shouldUseFrontFacing, cameraAngle);
                        PrepareTextures(null);
                        IsGrayMatLocked = false;

                        if(cascade != null) {
                            DetectFaces(null, currentTime);
                        }

                        if(faces.rows() > 0) {
                            recognizer.NumberOfEyesInMat(grayMat, faces.toList()[0]);
                        }

                        if(faceTracker != null) {
                            AddPoints(null);
                            TrackFace(null);
                            // Rescaling right after tracking means UpdateMaskPosition sees points
                            // in camera pixels.
                            RescalePoints();

                            if(lastTrackStatus) {
                                // Pose estimation runs on the first tracked face only when
                                // tracking reported success.
                                positioner.RunEstimationPose(grayMat, faceTracker.getPoints()[0]);
                            }
                        }
                    }, threadPool)
                    .ContinueInMainThreadWith((Task task) => {
                        // Mask and debug updates touch Unity objects, so they run in the
                        // main-thread continuation. Returning to CopyTextures there lets the next
                        // frame start only after this one is applied.
                        UpdateMaskPosition(null);
                        if(!IsGrayMatLocked) {
                            DebugOperations();
                        }
                        currentPhase = ARPhase.CopyTextures;
                    });
                    // Theres no need to wait the thread as the texture thread probably won't have done
                    // it's task by the time it will be called
                }

                yield return 0;
            }

            isARLoopStopped = true;
        }

        /// <summary>
        /// This reads the first tracked face only, and leaves the points as they are while no face
        /// has been added since the tracker was reset. The array is reused while the point count
        /// stays the same.
        /// </summary>
        void RescalePoints() {
            var trackedFaces = faceTracker.getPoints();
            if (trackedFaces.Count == 0) {
                return;
            }

            var points = trackedFaces[0];

            if (scaledPoints == null || scaledPoints.Length != points.Length) {
                scaledPoints = new Point[points.Length];
            }

            for (int i = 0; i < points.Length; i++) {
                var p = points[i];

                // A point at (80,45) with currentScale 0.25 becomes (320,180) in camera pixels.
                scaledPoints[i] = new Point(p.x / currentScale, p.y / currentScale);
            }
        }

        /// <summary>
        /// Does nothing when tracking failed this frame. With tracked points and a detection it
        /// feeds the gestures, adds the mask on first use or updates it after that, and drives any
        /// running animation.
        /// </summary>
        void UpdateMaskPosition(Task t = null) {
            var hasCharacter = CurrentCharacter != null;
            if (!hasCharacter) {
                return;
            }

            var currChar = CurrentCharacter;

            if(lastTrackStatus && hasCharacter) {
                if(faceTracker.getPoints().Count > 0) {
                    if(faces.rows() > 0) {
                        gestureRecognizer.UpdatePoints(scaledPoints);
                        if(currChar.Active) {
                            currChar.UpdateMask(scaledPoints);
                        } else {
                            currChar.AddMask(scaledPoints, cameraWidth, cameraHeight, currentScale);
                            currChar.Active = true;
                        }

                        if(CurrentCharacter is IAnimationSupport) {
                            var animatable = CurrentCharacter as IAnimationSupport;
                            if(animatable.IsAnimationRunning) {
                                animatable.UpdateAnimation(scaledPoints);
                            }    
                        }

                        LastTimeHadAFace = Time.fixedTime;
                    } else {
                        // Tracked points without a detection keep the mask until REMOVE_MASK_DELAY
                        // passes. A face last seen at fixedTime 10.0 keeps the mask until
                        // fixedTime passes 15.0.
                        if (LastTimeHadAFace + REMOVE_MASK_DELAY < Time.fixedTime && currChar.Active) {
                            currChar.DestroyMask();
                            currChar.Active = false;
                            calcOpticalFlow = false;
                        }
                    }
                } else if (currChar.Active) {
                    currChar.DestroyMask();
                    currChar.Active = false;
                    calcOpticalFlow = false;
                }
            }
        }

        /// <summary>
        /// Gestures are sampled every TimeToConfirmGesture seconds and need NumberOfConfirmations
        /// consecutive positives. With defaults, samples at t, t+0.125 and t+0.25 trigger an
        /// animation, followed by a 5 second pause.
        /// </summary>
        private void FixedUpdate() {
            var currentTime = Time.fixedTime;

            if (nextGestureCheck > currentTime) {
                return;
            }

            if (isAnimating) {
                return;
            }

            if (gestureRecognizer == null) {
                return;
            }

            // The lockout zeroes both counters without moving nextGestureCheck, so sampling
            // resumes on the first fixed step after it ends.
            if (GesturesAreDisabledUntil > currentTime) {
                numberOfMouths = 0;
                numberOfEyebrows = 0;
                return;
            }

            if (gestureRecognizer.IsMouthOpen) {
                numberOfMouths++;
            } else {
                numberOfMouths = 0;
            }

            // Mouth is checked first; a triggered mouth animation returns before eyebrows are
            // counted in that sample.
            if (numberOfMouths >= NumberOfConfirmations) {
                DoAnimation(CharacterAnimationType.MouthOpenAnimation);
                numberOfMouths = 0;
                numberOfEyebrows = 0;

                nextGestureCheck = currentTime + 5f;
                return;
            }

            if (gestureRecognizer.IsEyebrowsRaised) {
                numberOfEyebrows++;
            } else {
                numberOfEyebrows = 0;
            }

            if (numberOfEyebrows >= NumberOfConfirmations) {
                DoAnimation(CharacterAnimationType.EyebrowsRaisedAnimation);
                numberOfMouths = 0;
                numberOfEyebrows = 0;

                nextGestureCheck = currentTime + 5f;
                return;
            }

            nextGestureCheck = currentTime + TimeToConfirmGesture;
        }

        void OnDisable() {
            // Only asks ARLoop to stop; the loop still finishes a pending detection before it
            // exits.
            stopARLoop = true;

            if (webCamTexture != null) {
                webCamTexture.Stop();
            }
        }

        /// <summary>
        /// Fed scaled points in UpdateMaskPosition and polled for mouth and eyebrow states in
        /// FixedUpdate.
        /// </summary>
        GestureRecognizer gestureRecognizer = new GestureRecognizer();
        bool IsGrayMatLocked = false;

        /// <summary>
        /// Static tuning shared by all instances: the number of consecutive positive samples, and
        /// the seconds between samples.
        /// </summary>
        public static int NumberOfConfirmations = 3;
        public static float TimeToConfirmGesture = 0.125f;
        float nextGestureCheck;
        int numberOfMouths, numberOfEyebrows;

        public Camera ARCamera;

        public void OnBackButton() {
        }

        public void OnChangeCameraButton() {
            // The flag is flipped before the restart so init picks a device with the new facing.
            shouldUseFrontFacing = !shouldUseFrontFacing;
            StartCoroutine(RestartARLoop());
        }

        IEnumerator RestartARLoop() {
            // Keeps setting the stop flag once per frame until ARLoop reports it has exited. Only
            // then does init dispose the mats the loop used, and a new loop is started.
            while (!isARLoopStopped) {
                stopARLoop = true;

                yield return new WaitForEndOfFrame();
            }

            StartCoroutine(init());
            StartCoroutine(ARLoop());
        }

        public Transform BottomPanel, FlashButton, ToggleCameraButton;
        
        /* ANIMATION WITH BUTTON */
        private bool isAnimating = false;
        private CharacterAnimationType animationTypeToPlay = CharacterAnimationType.MouthOpenAnimation;

        /// <summary>
        /// Alternates the type on every call, even when DoAnimation refuses: mouth, then eyebrows,
        /// then mouth.
        /// </summary>
        public void DoStandardAnimation() {
            DoAnimation(animationTypeToPlay);
            animationTypeToPlay = animationTypeToPlay == CharacterAnimationType.MouthOpenAnimation ? CharacterAnimationType.EyebrowsRaisedAnimation : CharacterAnimationType.MouthOpenAnimation;
        }

        /// <summary>
        /// Only characters with animation support animate, and only when none is running and the
        /// 4-second isAnimating window has ended.
        /// </summary>
        public void DoAnimation(CharacterAnimationType animation) {
            if (!(CurrentCharacter is IAnimationSupport)) {
                return;
            }

            var animatable = CurrentCharacter as IAnimationSupport;
            if (animatable.IsAnimationRunning) {
                return;
            }

            if (isAnimating) {
                return;
            }
            isAnimating = true;

            // The sequence only clears isAnimating after 4 seconds; until then navigation and
            // gesture sampling are blocked.
            var s = DOTween.Sequence();
            s.AppendInterval(4);
            s.AppendCallback(() => {
                isAnimating = false;
            });
            s.SetAutoKill(true);

            Tracker.TrackAnimation(CurrentCharacter, animation);
            
            // PrepareAnimation starts it; UpdateMaskPosition then drives it with tracked points
            // while IsAnimationRunning stays true.
            animatable.PrepareAnimation(animation);
        }
    }
}
