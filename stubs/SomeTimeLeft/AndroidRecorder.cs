// Stand-in for SomeTimeLeft's recorder plug-in (SomeTimeLeft.Plugins): AndroidRecorder shares a
// recording through the OS; here it prints the file it is given.
using UnityEngine;

namespace SomeTimeLeft.Plugins
{
    public static class AndroidRecorder
    {
        public static void ShareRecording(string videoFileName)
        {
            Debug.Log("[AndroidRecorder] share recording " + videoFileName);
        }
    }
}
