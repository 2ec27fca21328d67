/*
 * Builds app-tracking events for ad views, the level reached and the first tutorial completion,
 * and hands them to the transport layer's tracking manager. Each public method looks up its event
 * token through a private enum in a map built once by the static constructor. It then attaches any
 * callback parameters and tracks the event immediately.
 */
using DalraVo.TransportLayer;
using System.Collections.Generic;

public static class AppTrackingAnalyticUtility
{
    private enum AppTrackingEventType
    {
		AD_Interstitial,
		AD_Rewarded,
        GD_TutorialFirst_Complete,
        GD_Player_Level
    }

    /// <summary>
    /// Every enum member has an entry, so the indexer lookups below never hit a missing key; a
    /// member added without a token here would throw KeyNotFoundException when its event fires.
    /// </summary>
    private static Dictionary<AppTrackingEventType, string> appTrackingEventMap;

    static AppTrackingAnalyticUtility()
    {
        appTrackingEventMap = new Dictionary<AppTrackingEventType, string>()
        {
            { AppTrackingEventType.GD_TutorialFirst_Complete, "885txt" },
            { AppTrackingEventType.AD_Interstitial, "ivpypo" },
            { AppTrackingEventType.AD_Rewarded, "2i9vkf" },
            { AppTrackingEventType.GD_Player_Level, "afdou5" }
        };
    }

    public static void InterstitialAdEvent(string mediation)
    {
        AppTrackingEvent appTrackingEvent = new AppTrackingEvent(appTrackingEventMap[AppTrackingEventType.AD_Interstitial]);

        appTrackingEvent.addCallbackParameter("mediation", mediation);
        // Network and line item are always sent as the literal na, so only the mediation label
        // differs between ad events.
        appTrackingEvent.addCallbackParameter("network", "na");
        appTrackingEvent.addCallbackParameter("lineItem", "na");

        TransportLayer.AppTrackingManager.TrackEvent( appTrackingEvent );
    }

    public static void RewardedAdEvent(string mediation)
    {
        AppTrackingEvent appTrackingEvent = new AppTrackingEvent(appTrackingEventMap[AppTrackingEventType.AD_Rewarded]);

        appTrackingEvent.addCallbackParameter("mediation", mediation);
        appTrackingEvent.addCallbackParameter("network", "na");
        appTrackingEvent.addCallbackParameter("lineItem", "na");

        TransportLayer.AppTrackingManager.TrackEvent( appTrackingEvent );
    }

    public static void LevelEvent(int level)
    {
        AppTrackingEvent appTrackingEvent = new AppTrackingEvent(appTrackingEventMap[AppTrackingEventType.GD_Player_Level]);

        // The level is sent as its ToString text, because callback parameters take strings.
        appTrackingEvent.addCallbackParameter("level", level.ToString());

        TransportLayer.AppTrackingManager.TrackEvent( appTrackingEvent );
    }

    public static void TutorialCompletedEvent()
    {
        AppTrackingEvent appTrackingEvent = new AppTrackingEvent(appTrackingEventMap[AppTrackingEventType.GD_TutorialFirst_Complete]);
        TransportLayer.AppTrackingManager.TrackEvent( appTrackingEvent );
    }
}
