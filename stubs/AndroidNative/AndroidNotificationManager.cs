// Stand-in for Android Native's AndroidNotificationManager: toast notifications; here it prints them.
using UnityEngine;

public class AndroidNotificationManager
{
    private static readonly AndroidNotificationManager _instance = new AndroidNotificationManager();

    public static AndroidNotificationManager Instance
    {
        get { return _instance; }
    }

    public void ShowToastNotification(string text, int duration)
    {
        Debug.LogFormat("[Toast] {0} ({1})", text, duration);
    }
}
