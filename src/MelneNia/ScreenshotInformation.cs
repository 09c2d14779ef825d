/*
 * Keeps a screenshot texture alive across scene loads so the Screenshot scene can show it.
 */
using UnityEngine;

namespace MelneNia
{
	public class ScreenshotInformation : MonoBehaviour
	{
		public Texture2D screenshot;
		public string copyright;
		
		private void Awake ()
		{
			DontDestroyOnLoad (gameObject);
		}
	}
}
