// Stand-in for Ultimate Mobile's UM_Camera: saves a picture to the phone's gallery; here it prints it.
using UnityEngine;

public class UM_Camera
{
    private static readonly UM_Camera _instance = new UM_Camera();

    public static UM_Camera Instance
    {
        get { return _instance; }
    }

    public void SaveImageToGalalry(Texture2D image)
    {
        Debug.LogFormat("[UM_Camera] saved a {0}x{1} picture to the gallery", image.width, image.height);
    }
}
