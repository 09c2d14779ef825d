// Stand-in for the Google Analytics plug-in: a service; it prints the hits it is sent.
using UnityEngine;

public static class GoogleAnalytics
{
    private static readonly GoogleAnalyticsClient _client = new GoogleAnalyticsClient();

    public static GoogleAnalyticsClient Client
    {
        get { return _client; }
    }

    public static void StartTracking()
    {
        Debug.Log("[GoogleAnalytics] tracking started");
    }
}

/// <summary>
/// The plug-in sends these hits to Google Analytics, while here they only reach the Unity log.
/// </summary>
public class GoogleAnalyticsClient
{
    public void SendScreenHit(string screenName)
    {
        Debug.Log("[GoogleAnalytics] screen " + screenName);
    }

    public void SendEventHit(string category, string action, string label, int value, bool nonInteraction)
    {
        Debug.LogFormat("[GoogleAnalytics] event {0}/{1} label={2} value={3} nonInteraction={4}",
            category, action, label, value, nonInteraction);
    }

    public void SendUserTimingHit(string category, string variable, int milliseconds, string label)
    {
        Debug.LogFormat("[GoogleAnalytics] timing {0}/{1} {2}ms label={3}", category, variable, milliseconds, label);
    }
}
