// Stand-in for Ultimate Mobile's UM_ShareUtility: shares a picture through the OS; here it prints it.
using UnityEngine;

public static class UM_ShareUtility
{
    public static void ShareMedia(string caption, string message, Texture2D image)
    {
        Debug.LogFormat("[UM_ShareUtility] share \"{0}\" message={1} picture={2}", caption, message ?? "(none)",
            image == null ? "(none)" : image.width + "x" + image.height);
    }
}
