/*
 * Lazily creates one shared webcam texture, preferring a front-facing device, and shows it on a
 * Unity object. A caller runs ConfigureCameraTexture as a coroutine. It starts playback, waits
 * until the feed reports a real width, and assigns the feed as the object's main texture. It then
 * sizes the object and the main camera to the frame before calling the optional handler.
 * StopCamera drops the texture, so the next read of UserCamera builds a new one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelneNia {
    public class WebCamUtils {
        private static WebCamUtils _instance;

        /// <summary>
        /// Requested frame rate passed to each WebCamTexture built here.
        /// </summary>
        private const int CAMERA_FPS = 20;

        public static WebCamUtils Instance {
            get {
                if(_instance == null) {
                    _instance = new WebCamUtils();
                }

                return _instance;
            }
        }

        private WebCamTexture _userCamera;

        public WebCamTexture UserCamera {
            get {
                // Stays null when no device exists, so each read tries to create the camera again.
                if (_userCamera == null) {
                    CreateCamera();
                }

                return _userCamera;
            }
        }

        public void StopCamera() {
            if (_userCamera != null) {
                _userCamera.Stop();
                _userCamera = null;
            }
            // Reset even when no camera existed, so callers must rerun ConfigureCameraTexture
            // after stopping.
            IsUserCameraInitialized = false;
        }


        public bool IsUserCameraInitialized { get; private set; }

        /// <summary>
        /// Create the camera for rendering.
        /// </summary>
        private void CreateCamera() {

            Debug.Log(string.Format("Width: {0}, height: {1}", Screen.width, Screen.height));
            // Screen height is passed as the width and screen width as the height. A 1080x1920
            // portrait screen therefore requests 1920x1080.
            _userCamera = FindCamera(Screen.height, Screen.width, true);
         
        }

        private WebCamTexture FindCamera(int width, int height, bool useFrontCamera) {
            if (WebCamTexture.devices.Length < 1) {
                return null;
            }

            WebCamTexture camera = null;
            for (var index = 0; index < WebCamTexture.devices.Length; ++index) {
                var device = WebCamTexture.devices[index];
                // Takes the first device whose facing matches the request.
                var hasExpectedFrontStatus = useFrontCamera == device.isFrontFacing;
                if (hasExpectedFrontStatus) {
                    camera = new WebCamTexture(device.name, width, height, CAMERA_FPS);
                    break;
                }
            }

            // With no matching device, the first listed device is used instead.
            if (camera == null) {
                camera = new WebCamTexture(WebCamTexture.devices[0].name, width, height, CAMERA_FPS);
            }

            return camera;
        }

        /// <summary>
        /// Configure the camera to render to @Texture UserCamera.
        /// </summary>
        public IEnumerator ConfigureCameraTexture(GameObject obj, OnCameraConfiguredHandler completionHandler) {
            var userCamera = UserCamera;

            // With no device, the coroutine ends without setting the texture, calling the handler
            // or setting the flag.
            if (userCamera == null) {
                yield return 0;
                yield break;
            }

            userCamera.Play();

            while (true) {
                // Waits one frame if no new frame arrived yet, then continues either way.
                if (!userCamera.didUpdateThisFrame) {
                    yield return 0;
                }

                // A width of 16 or less is treated as not yet streaming, so pixels are read each
                // frame until the real size arrives.
                while (userCamera.width <= 16) {
                    userCamera.GetPixels32 ();
                    yield return new WaitForEndOfFrame ();
                }

                obj.GetComponent<Renderer>().material.mainTexture = userCamera;

                UpdateLayout(obj, completionHandler);
                break;
            }

            IsUserCameraInitialized = true;
        }

        /// <summary>
        /// Update the layout of the given @GameObject to match the camera configured to texture.
        /// </summary>
        /// <param name="gameObject">game object to update to match the layout</param>
        private void UpdateLayout(GameObject gameObject, OnCameraConfiguredHandler completionHandler) {
            var userCamera = UserCamera;

            gameObject.transform.localRotation = Quaternion.identity;
            // Scale equals the frame's pixel size, one unit per pixel.
            gameObject.transform.localScale = new Vector3(userCamera.width, userCamera.height, 1f);

            if (userCamera.videoRotationAngle == 90) {
                gameObject.transform.eulerAngles = new Vector3(0f, 0f, -90f);
            } else if (userCamera.videoRotationAngle == 270) {
                gameObject.transform.eulerAngles = new Vector3(0f, 0f, 90f);
            }

            var scaleX = 0f;
            var scaleY = 0f;

            // For 90 and 270 the axes are swapped, so scaleY is the height as shown on screen.
            if (userCamera.videoRotationAngle == 90 || userCamera.videoRotationAngle == 270) {
                scaleX = gameObject.transform.localScale.y;
                scaleY = gameObject.transform.localScale.x;
            } else if (userCamera.videoRotationAngle == 0 || userCamera.videoRotationAngle == 180) {
                scaleX = gameObject.transform.localScale.x;
                scaleY = gameObject.transform.localScale.y;
            }

            // Half the shown height fills the view vertically. A 640x480 frame at angle 0 gives
            // 240.
            Camera.main.orthographicSize = scaleY / 2;

            if (completionHandler != null) {
                completionHandler.OnCameraConfigured();
            }
        }

        /// <summary>
        /// Called once layout is done.
        /// </summary>
        public interface OnCameraConfiguredHandler {
            void OnCameraConfigured();
        }
    }
}
