/*
 * Shows the shared webcam texture on this object's renderer through WebCamUtils, pauses and
 * resumes the camera as the object is disabled and enabled, and loads the NorbenoApp scene when
 * the terms screen is closed.
 */
using Fabric.Crashlytics;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace MelneNia
{
    public class AlternateTOSController : MonoBehaviour
    {
        bool isMovingScene;
        private WebCamTexture UserCamera => WebCamUtils.Instance.UserCamera;
        private bool IsUserCameraInitialized => WebCamUtils.Instance.IsUserCameraInitialized;

        // Use this for initialization
        void Start()
        {
            StartCoroutine(WebCamUtils.Instance.ConfigureCameraTexture(gameObject, null));
        }

        // Update is called once per frame
        void Update()
        {
            if (!IsUserCameraInitialized) return;
        }

        private void OnDisable()
        {
            if (UserCamera == null) return;

            if (isMovingScene)
            {
                // Leaving through OnCloseTOS only clears the material's texture and does not stop
                // the shared camera.
                gameObject.GetComponent<Renderer>().material.mainTexture = null;
            }
            else
            {
                UserCamera.Stop();
            }
        }

        private void OnEnable()
        {
            if (UserCamera == null) return;

            UserCamera.Play();
        }

        public void OnCloseTOS()
        {
            // Set before LoadScene so that the OnDisable fired while this scene unloads takes the
            // detach branch.
            isMovingScene = true;
            SceneManager.LoadScene("NorbenoApp");
        }
    }
}
