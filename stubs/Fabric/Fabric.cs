// Stand-in for the Fabric SDK (Crashlytics and Answers): services; they print what they are sent.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message)
        {
            Debug.Log("[Crashlytics] " + message);
        }
    }
}

namespace Fabric.Answers
{
    public static class Answers
    {
        public static void LogCustom(string eventName, Dictionary<string, object> customAttributes = null)
        {
            string attributes = customAttributes == null
                ? string.Empty
                : " {" + string.Join(", ", customAttributes.Select(a => a.Key + "=" + a.Value)) + "}";
            Debug.Log("[Answers] " + eventName + attributes);
        }
    }
}
