/*
 * Reports app navigation and usage to Google Analytics through one static Tracker instance, which
 * holds the state that every call shares. Each screen or mask has an Enter method and an Exit
 * method. Enter sends an event and a screen hit and starts a named timer. Exit sends the elapsed
 * time for that timer, so Enter must come first or no timing is sent. The camera methods flip a
 * flag that labels every later event as front camera or other.
 */
using UnityEngine;
using System.Collections.Generic;
using MelneNia.Masks;

namespace MelneNia
{
    public class Tracker
    {
        /// <summary>
        /// Sent as the last argument of every timing hit.
        /// </summary>
        private const string OS = "Android";
        /// <summary>
        /// Start times in seconds, keyed by timer name. Screen timers and mask timers share this
        /// one dictionary, so a mask named "boot", "tos", "tutorial", "game" or "photo" would
        /// overwrite that screen's timer.
        /// </summary>
        private readonly Dictionary<string, float> MeasurementTimers = new Dictionary<string,float>();
        /// <summary>
        /// Starts true, so events sent before either camera method runs are labelled "Selfie".
        /// </summary>
        private bool isFrontCamera = true;

        public Tracker()
        {
        }

        /// <summary>
        /// Created when the type is first used; every static method goes through it.
        /// </summary>
        private static Tracker Instance = new Tracker();

        public static void BeginTracking()
        {
            GoogleAnalytics.StartTracking();
        }

        public static void TrackBootEnter()
        {
            Instance.TrackEvent("App", "App Start");
            Instance.TrackScreen("Boot");
            
            Instance.BeginTimer("boot");
        }
        public static void TrackBootExit()
        {
            Instance.TrackEvent("App", "Leaving Boot Screen");
            // Reports, under category "wait", the time since TrackBootEnter started the "boot"
            // timer.
            Instance.RecordTimer("wait", "boot");
        }

        public static void TrackTOSEnter()
        {
            Instance.TrackEvent("App", "Viewing Terms of Service");
            Instance.TrackScreen("TOS");

            Instance.BeginTimer("tos");
        }
        public static void TrackTOSExit()
        {
            Instance.TrackEvent("App", "Closing Terms of Service");

            Instance.RecordTimer("reading", "tos");
        }

		public static void TrackTutorialEnter()
		{
			Instance.TrackEvent("App", "Entering Tutorial");
			Instance.TrackScreen("tutorial");

			Instance.BeginTimer("tutorial");
		}

		public static void TrackTutorialExit()
		{
			Instance.TrackEvent("App", "Leaving Tutorial");
			
			Instance.RecordTimer("reading", "tutorial");
		}

        public static void TrackGame()
        {
            Instance.TrackEvent("App", "Starting Game");
            Instance.TrackScreen("game");

            Instance.BeginTimer("game");
        }
        public static void TrackGameExit()
        {
            Instance.TrackEvent("App", "Leaving Game");

            Instance.RecordTimer("playing", "game");
        }

        public static void TrackMaskEnter(ICharacterMask mask)
        {
            Debug.Log("Entering mask");

            // The mask's name serves as the event category, the screen name and the timer key.
            Instance.TrackEvent(mask.Name(), "Selected");
            Instance.TrackScreen(mask.Name());

            Instance.BeginTimer(mask.Name());
		}
		public static void TrackMaskExit(ICharacterMask mask)
		{
			Debug.Log("Leaving mask");

			Instance.RecordTimer("playing", mask.Name());
		}

        public static void TrackPhotoEditorEnter()
        {
            Debug.Log("Entering photo editor");
            Instance.TrackEvent("App", "Entering Photo Editor");
            Instance.TrackScreen("PhotoEditor");
			
			Instance.BeginTimer("photo");
		}

		public static void TrackPhotoEditorExit()
		{
			Instance.TrackEvent("App", "Leaving Photo Editor");

			Instance.RecordTimer("editing", "photo");
		}

        public static void TrackPhotoSharePicture()
        {
            Instance.TrackEvent("App", "Photo Shared");
        }

        public static void TrackPhotoTextAdded()
        {
            Instance.TrackEvent("App", "Adding/Editing Caption");
        }

        public static void TrackPhoto(ICharacterMask mask)
        {
            Instance.TrackEvent(mask.Name(), "Photo Taken");
        }

        public static void TrackAnimation(ICharacterMask mask, CharacterAnimationType type)
        {
            string action = string.Empty;

            // Only the eyebrow-raise and mouth-open types get their own label; any other type is
            // reported as "Standard Animation".
            switch(type)
            {
            case CharacterAnimationType.EyebrowsRaisedAnimation:
                action = "Eyebrow Animation";
                break;
            case CharacterAnimationType.MouthOpenAnimation:
                action = "Mouth Animation";
                break;
            default:
                action = "Standard Animation";
                break;
            }
            Instance.TrackEvent(mask.Name(), action);
        }

        public static void TrackFrontalCamera()
        {
            Instance.TrackEvent("App", "Using Front Camera");
            Instance.TrackScreen("UsingFrontCamera");
            // Changes the label only for events sent after this point; earlier hits keep their old
            // label.
            Instance.isFrontCamera = true;

        }
        public static void TrackBackCamera()
        {
            Instance.TrackEvent("App", "Using Back Camera");
            Instance.TrackScreen("UsingBackCamera");
            Instance.isFrontCamera = false;
        }

        private void TrackScreen(string screenName)
        {
            GoogleAnalytics.Client.SendScreenHit(screenName);
        }

        private void BeginTimer(string name)
        {
            // Overwrites any earlier start for the same name, so calling Enter twice measures from
            // the second call.
            MeasurementTimers[name] = Time.realtimeSinceStartup;
        }

        private void RecordTimer(string category, string name)
        {
            // Without a prior BeginTimer nothing is sent. The entry is not removed afterwards, so
            // a second RecordTimer measures again from the same start.
            if(!MeasurementTimers.ContainsKey(name))
                return;
            
            // realtimeSinceStartup keeps counting while Time.timeScale is zero, so paused time is
            // included in the measurement.
            float time = Time.realtimeSinceStartup - MeasurementTimers[name];
            
            // Converts seconds to whole milliseconds by truncation: 2.3456 s becomes 2345 ms.
            GoogleAnalytics.Client.SendUserTimingHit(category, name, (int)(time * 1000), OS);
            
            Debug.LogFormat("Timer.{0} = {1}ms", name, (int)(time * 1000));
        }

        private void TrackEvent(string category, string action)
        {
            // Every event carries the camera label, and the last two arguments are the same on
            // every call.
            GoogleAnalytics.Client.SendEventHit(category, action, isFrontCamera ? "Selfie" : "Other", -1, false);
        }
    }
}
