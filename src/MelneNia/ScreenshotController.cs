/*
 * Shows the screenshot from the previous scene and lets the user caption, share or discard it.
 * OnEnable takes the texture from the persistent "Screenshot Texture" object. AddText or a double
 * tap opens and focuses the caption field, scrolling the content up while editing; FinishedAddText
 * scrolls it back and hides an empty field. SharePicture captures the screen without the canvas,
 * saves it and opens sharing, and CancelSharing returns to the NorbenoApp scene.
 */
using Fabric.Answers;
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;

namespace MelneNia
{
	public class ScreenshotController : MonoBehaviour
	{
		private Texture2D _screenshotTexture;

		[SerializeField]
		private RawImage _screenshot;

		[SerializeField]
		private Texture2D _logo;

		[SerializeField]
		private InputField _input;

		[SerializeField]
		private Canvas _mainCanvas;

		[SerializeField]
		private Transform _scrollableContent;
		/// <summary>
		/// requiresScroll makes FinishedAddText scroll back only after AddText actually moved the
		/// content.
		/// </summary>
		private float positionBeforeScrolling;
		private bool requiresScroll;
		/// <summary>
		/// -1 until Start records the content's initial height, which AddText then uses as the
		/// editing position.
		/// </summary>
		private float middleOfScreen = -1;


		private void OnEnable ()
		{
			var screenshotObject = GameObject.Find ("Screenshot Texture");

			if (screenshotObject != null) {
				var screenshotInformation = screenshotObject.GetComponent<ScreenshotInformation> ();
				_screenshotTexture = screenshotInformation.screenshot;
				_screenshot.texture = _screenshotTexture;
			}
		}
		private void Update(){
			foreach(Touch t in Input.touches){
				if (t.tapCount == 2) {
					_input.ActivateInputField ();
					_input.Select ();
					break;
				}
			}
		}
		private void Start ()
		{


			Tracker.TrackPhotoEditorEnter();
			middleOfScreen = _scrollableContent.position.y;
		}

		public void SharePicture ()
		{
			Tracker.TrackPhotoSharePicture();
			StartCoroutine ("GenerateShare");
		}

		public void AddText(){
			Tracker.TrackPhotoTextAdded ();
			// An open field with text is refocused, an open empty field is closed, and a closed
			// field is opened and focused.
			if(_input.transform.gameObject.activeSelf){
				if(_input.text != string.Empty){
					_input.ActivateInputField ();
					_input.Select ();
				}
				else{
					_input.transform.gameObject.SetActive(false);
				}
			}
			else{
				_input.transform.gameObject.SetActive(true);
				_input.ActivateInputField ();
				_input.Select ();
			}

			// Only runs while the content sits below its starting height: it tweens up over 0.25 s
			// and remembers where it was.
			if(_scrollableContent.position.y < middleOfScreen){
				requiresScroll = true;
				positionBeforeScrolling = _scrollableContent.position.y;
				var sequence = DOTween.Sequence();
				sequence.Append (_scrollableContent.transform.DOMoveY (middleOfScreen, 0.25f).SetEase(Ease.InOutCubic));
				sequence.SetAutoKill (true);
			}
		}

		public void FinishedAddText(){
			if(requiresScroll){
				requiresScroll = false;
				var sequence = DOTween.Sequence();
				sequence.Append (_scrollableContent.transform.DOMoveY (positionBeforeScrolling, 0.25f).SetEase(Ease.InOutCubic));
				sequence.SetAutoKill (true);
			}
			
			if (_input.text == string.Empty) {
				_input.transform.gameObject.SetActive (false);
			} 
		}

		/// <summary>
		/// Returns to Norbeno App scene
		/// </summary>
		private void CloseThisScene(){
			SceneManager.LoadScene ("NorbenoApp");
			Tracker.TrackPhotoEditorExit ();
		}
		/// <summary>
		/// Cancels sharing
		/// </summary>
		public void CancelSharing ()
		{
			CloseThisScene ();
		}

		/// <summary>
		/// Generates the share.
		/// </summary>
		/// <returns>The share.</returns>
		private IEnumerator GenerateShare ()
		{
			// The canvas is hidden, then the coroutine waits a frame and its end, so the pixels
			// read below come from a frame rendered without the UI.
			yield return new WaitForEndOfFrame ();

			//hide ui
			_mainCanvas.enabled = false;
			yield return 0;

			yield return new WaitForEndOfFrame ();

			var rTexture = new RenderTexture (Screen.width, Screen.height, 16);
			var tex2D = new Texture2D (rTexture.width, rTexture.height);

			rTexture.Create ();

			Camera.main.targetTexture = rTexture;
			tex2D.ReadPixels (new Rect (0, 0, rTexture.width, rTexture.height), 0, 0);
			tex2D.Apply ();
			Camera.main.targetTexture = null;
			Destroy (rTexture);

			//show again
			_mainCanvas.enabled = true;

			AndroidNotificationManager.Instance.ShowToastNotification("Sua foto foi salva na galeria!", 5);
			// Saving and sharing run one frame after the toast, both with the same texture.
			yield return 0;
			UM_Camera.Instance.SaveImageToGalalry (tex2D);
			UM_ShareUtility.ShareMedia ("MelneNia", null, tex2D);
		}
	}
}
