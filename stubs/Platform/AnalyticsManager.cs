// Stand-in for the analytics service of the mobile build: logs each event.
using Newtonsoft.Json;
using UnityEngine;

public class AnalyticsManager
{
    public static AnalyticsManager Instance
    {
        get { return Nested.instance; }
    }

    private class Nested
    {
        internal static readonly AnalyticsManager instance = new AnalyticsManager();
    }

    public void SendEvent(string eventName)
    {
        Debug.Log("Analytics event: " + eventName);
    }

    public void SendEvent(object evt)
    {
        Debug.Log("Analytics event: " + evt.GetType().Name + " " + JsonConvert.SerializeObject(evt));
    }
}
