/*
 * Drives the tutorial scene. It logs entry to Tracker, starts the shared webcam setup, and swaps
 * the skip and start captions when the last-page toggle changes. It pauses the camera when the
 * object is disabled and resumes it when enabled. Accepting the tutorial records the tutorial
 * timer and loads the "NorbenoApp" scene.
 */
using UnityEngine;
using MelneNia.Masks;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace MelneNia
{
    public class TutorialController : MonoBehaviour
    {
        public GameObject SkipCaption;
        public GameObject StartCaption;
        public Toggle LastPage;
        public Image Mouth;
        public Image Eyebrow;

        private int _CurrentPage = 0;

		WebCamTexture UserCamera
		{
			get { return WebCamUtils.Instance.UserCamera; }
		}
		bool IsUserCameraInitialized
		{
			get { return WebCamUtils.Instance.IsUserCameraInitialized; }
		}


		private void ChangeCaption(bool useStartCaption)
    	{
    		SkipCaption.SetActive(!useStartCaption);
    		StartCaption.SetActive(useStartCaption);
    	}
    	
        public void OnPageSelected()
        {
            // When the last page's toggle is on, the start caption shows; otherwise the skip
            // caption returns.
            ChangeCaption(LastPage.isOn);
        }

        void Start()
        {
            Tracker.TrackTutorialEnter();

			StartCoroutine( WebCamUtils.Instance.ConfigureCameraTexture(gameObject, null) );
        }

        void Update()
        {
            if (!IsUserCameraInitialized)
                return;
        }

        void OnDisable()
        {
            // Guards against no camera having been created yet.
            if (UserCamera == null)
                return;

            UserCamera.Stop();
        }


        void OnEnable()
        {
            if (UserCamera == null)
                return;

            UserCamera.Play();
        }

        public void OnStartAppAccepted()
        {
            // Runs before LoadScene so the tutorial timing is reported while this scene is still
            // loaded.
            Tracker.TrackTutorialExit();

            SceneManager.LoadScene("NorbenoApp");
        }
    }
}
