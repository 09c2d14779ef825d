/*
 * Shows the shared user camera on this object while the terms screen is open; on acceptance it
 * saves the TOS preference and loads the Tutorial scene.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;

namespace MelneNia
{
	public class TOSController : MonoBehaviour
	{
		private bool isMovingScene;

		private WebCamTexture UserCamera
		{
			get
			{
				return WebCamUtils.Instance.UserCamera;
			}
		}

		private bool IsUserCameraInitialized
		{
			get
			{
				return WebCamUtils.Instance.IsUserCameraInitialized;
			}
		}

		private void Start ()
		{
			Tracker.TrackTOSEnter();
			StartCoroutine (WebCamUtils.Instance.ConfigureCameraTexture (gameObject, null));
		}

		private void Update ()
		{
			if (!IsUserCameraInitialized) {
				return;
			}
		}

		private void OnDisable ()
		{
			if (UserCamera == null) {
				return;
			}

			// When leaving through acceptance, the camera keeps running and only this material
			// releases it; any other disable stops the camera, and OnEnable plays it again.
			if (isMovingScene) {
				GetComponent<Renderer> ().material.mainTexture = null;
			} else {
				UserCamera.Stop ();
			}
		}

		private void OnEnable ()
		{
			if (UserCamera == null) {
				return;
			}

			UserCamera.Play ();
		}

		public void OnTOSAccepted ()
		{
			isMovingScene = true;
			PlayerPrefs.SetInt ("TOS", 1);
			SceneManager.LoadScene ("Tutorial");
			Tracker.TrackTOSExit ();
		}
	}
}
