/*
 * Turns one button into a tap-for-photo, hold-for-video shutter. Pressed starts Hold, which adds
 * 0.1 to _pressTimer every 0.1 s, starts Recorder once the timer reaches 0.15 and stops it at
 * 10.1. NotPressed decides on release between a photo and stopping the recording. A photo is
 * captured without the UI camera, stored in the persistent ScreenshotInformation, and the
 * Screenshot scene is loaded.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using SomeTimeLeft.Plugins;
using DG.Tweening;

namespace MelneNia
{
    public class ShutterButton : MonoBehaviour, IEventSystemHandler
	{
		public bool IsRecording
		{
			get
			{
				return _isRecording;
			}
		}


		private float _pressTimer;
		private bool _isRecording, _isHolding;
		/// <summary>
		/// With 0.1 s ticks, recording starts on the second tick, when the timer reaches 0.2.
		/// </summary>
		private float _screenshotThreshold = 0.15f;
		private Animator _animator;

		public Capture Recorder;
		public Image ProgressImage;

		public void Pressed (BaseEventData eventData)
		{
			// Started by name so that ResetShutter can stop it with StopCoroutine("Hold").
			StartCoroutine ("Hold");
		}

		public void NotPressed (BaseEventData eventData)
		{
			// A release after one tick (timer 0.1) takes a photo. After the 10.1 cutoff,
			// ResetShutter has zeroed the timer while _isHolding is still true, so that release
			// does nothing.
			if (_pressTimer < _screenshotThreshold && !_isHolding) {
				Debug.Log("Screenshot");
				StartCoroutine("GenerateScreenshot");
				ResetShutter ();
			} else if (_pressTimer > _screenshotThreshold) {
				StopRecording ();
			}
			_isHolding = false;
		}

		private void OnEnable ()
		{
			_animator = GetComponent<Animator>();
		}

		private void StopRecording() {
			_isRecording = false;
			ResetShutter ();

			if (Recorder.isRunning) {
				Debug.Log ("Stopped");
				Recorder.StopCapturing ();

				// The video is shared 1.25 s after capture stops, through a self-killing tween
				// sequence.
				var sequence = DOTween.Sequence ();
				sequence.AppendInterval (1.25f);
				sequence.AppendCallback (() => {
					AndroidRecorder.ShareRecording (Recorder.VideoFileName);
				});
				sequence.SetAutoKill (true);
			}

			Debug.Log("Stop Recording");
			ProgressImage.fillAmount = 0;
		}

		private void ResetShutter ()
		{
			StopCoroutine ("Hold");
			_pressTimer = 0;
			ProgressImage.fillAmount = 0;
		}

		/// <summary>
		/// Generates the screenshot.
		/// </summary>
		/// <returns>The screenshot.</returns>
		private IEnumerator GenerateScreenshot ()
		{
			//wait for graphics to render
			yield return new WaitForEndOfFrame ();

			var uiCamera = GameObject.FindGameObjectWithTag ("UICamera");
			var rTexture = new RenderTexture (Screen.width, Screen.height, 16);
			var tex2D = new Texture2D (rTexture.width, rTexture.height);

			//hide ui
			uiCamera.SetActive (false);
			// The main camera renders while the UI camera object is inactive, before the pixels
			// are read.
			Camera.main.Render ();

			rTexture.Create ();

			Camera.main.targetTexture = rTexture;
			tex2D.ReadPixels (new Rect (0, 0, rTexture.width, rTexture.height), 0, 0);
			tex2D.Apply ();

			//show again
			uiCamera.SetActive (true);
			Camera.main.targetTexture = null;
			Destroy (rTexture);

			var screenshotInfo = GameObject.Find ("Screenshot Texture").GetComponent<ScreenshotInformation>();
			screenshotInfo.screenshot = tex2D;

			SceneManager.LoadScene ("Screenshot");
			Tracker.TrackPhoto (GameObject.Find("Quad").GetComponent<NorbenoApp>().CurrentCharacter);
		}

		private IEnumerator Hold ()
		{
            while (true)
            {
                yield return new WaitForSeconds(0.1f);

                _pressTimer += 0.1f;
                _animator.SetFloat("Press Timer", _pressTimer);
                if (_pressTimer >= _screenshotThreshold && !_isRecording)
                {
                    _isRecording = true;
                    _isHolding = true;
                    Debug.Log("Start Recording");
                    Recorder.StartCapturing();
                    Debug.Log("YAY, recording");
                }
                else if (_isRecording && _pressTimer >= 10.1f)
                {
                    Debug.Log("TOO MUCH TIME RECORDING, STOPPING.");
                    StopRecording();
                }

                if (_isRecording)
                {
                    // Fills over 10 s of holding: a timer of 5 gives 0.5.
                    ProgressImage.fillAmount = Mathf.Clamp(_pressTimer / 10, 0, 1);
                }
            }			
		}
	}
}
