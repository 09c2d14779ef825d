// Stand-in for SomeTimeLeft's screen recorder plug-in (SomeTimeLeft.Plugins): Capture records the
// screen into a video file; here it names the file and prints what it is asked.
using System;
using UnityEngine;

namespace SomeTimeLeft.Plugins
{
    public class Capture : MonoBehaviour
    {
        public bool isRunning { get; private set; }

        /// <summary>
        /// The file of the latest recording, named when it starts.
        /// </summary>
        public string VideoFileName { get; private set; }

        public void StartCapturing()
        {
            if (isRunning)
                return;
            VideoFileName = "Capture_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".mp4";
            isRunning = true;
            Debug.Log("[Capture] recording started: " + VideoFileName);
        }

        public void StopCapturing()
        {
            if (!isRunning)
                return;
            isRunning = false;
            Debug.Log("[Capture] recording stopped: " + VideoFileName);
        }
    }
}
