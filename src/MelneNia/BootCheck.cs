/*
 * Logs startup, starts the Boot and NorbenoApp clocks, begins configuring the shared webcam
 * texture on this object and caps the frame rate at 30. After a short delay it loads the tracker,
 * stops the Boot clock and picks the next scene. The camera is stopped and restarted as this
 * object is disabled and enabled.
 */
using Fabric.Crashlytics;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelneNia
{
    public class BootCheck : MonoBehaviour
    {
        void Start()
        {
            Crashlytics.Log("MelneNia " + VersionCode.version + " started.");

            TimeMeasurement.StartTimer(TimeMeasurement.Clock.Boot);
            // The NorbenoApp clock starts here, but only the Boot clock is stopped in BootDelay.
            TimeMeasurement.StartTimer(TimeMeasurement.Clock.NorbenoApp);

            StartCoroutine(WebCamUtils.Instance.ConfigureCameraTexture(gameObject, null));
            StartCoroutine("BootDelay");

            Application.targetFrameRate = 30;
        }

        private IEnumerator BootDelay()
        {
            yield return new WaitForSeconds(0.25f);

            NorbenoApp.LoadTracker();

            // Boot time therefore covers the 0.25 s wait and LoadTracker. A TOS value of 0, which
            // GetInt also returns when the key was never saved, sends the user to the TOS scene.
            TimeMeasurement.StopTimer(TimeMeasurement.Clock.Boot);

            // load TOS
            if (PlayerPrefs.GetInt("TOS") == 0) { SceneManager.LoadScene("TOS"); }
            else { SceneManager.LoadScene("NorbenoApp"); }
        }

        private WebCamTexture UserCamera => WebCamUtils.Instance.UserCamera;
        private bool IsUserCameraInitialized => WebCamUtils.Instance.IsUserCameraInitialized;

        // Update is called once per frame
        void Update()
        {
            if (!IsUserCameraInitialized) return;
        }

        private void OnDisable()
        {
            if (UserCamera == null) return;

            UserCamera.Stop();
        }

        private void OnEnable()
        {
            if (UserCamera == null) return;

            UserCamera.Play();
        }
    }
}
