// Stand-in for the MobileAppTracker analytics plug-in (no analytics here): events are only logged.
using UnityEngine;

public static class MobileAppTracker
{
    public static void TrackEvent(string eventName) => Debug.Log("MobileAppTracker.TrackEvent: " + eventName);
}
