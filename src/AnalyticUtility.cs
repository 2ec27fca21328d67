/*
 * Acts as a thin static front end to the transport layer's analytic manager. Plain events go
 * through by name with an int value or a platform list, while the GD_Player and UI_Button helpers
 * pack their arguments into a fresh property dictionary sent under a shared label.
 */
using DalraVo.TransportLayer;
using System.Collections.Generic;

public class AnalyticUtility
{
    /// <summary>
    /// Labels under which the property-based events below are sent.
    /// </summary>
    public static class EventLabel
    {
        public static readonly string UIButtonLabel = "UI_Button";
        public static readonly string UIPopupLabel  = "UI_Popup";
        public static readonly string GDPlayerLabel = "GD_Player";
    }

    public static void SendEvent( string eventName, int value )
    {
        TransportLayer.AnalyticManager.SendEvent( eventName, value );
    }

    public static void SendEvent( string eventName, params AnalyticPlatform[] platforms )
    {
        TransportLayer.AnalyticManager.SendEvent(eventName, platforms);
    }

    public static void LogGD_PlayerEvent(string statusType)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        properties["StatusType"] = statusType;

        TransportLayer.AnalyticManager.SendEvent(EventLabel.GDPlayerLabel, properties);
    }

    public static void LogGD_PlayerEvent(string statusType, string stats)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        properties["StatusType"] = statusType;
        properties["Stats"]      = stats;

        TransportLayer.AnalyticManager.SendEvent(EventLabel.GDPlayerLabel, properties);
    }

    /// <summary>
    /// Builds the same properties as the two-argument overload, but also passes value to the
    /// manager alongside them instead of storing it as a property.
    /// </summary>
    public static void LogGD_PlayerEvent(string statusType, string stats, int value)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        properties["StatusType"] = statusType;
        properties["Stats"]      = stats;

        TransportLayer.AnalyticManager.SendEvent(EventLabel.GDPlayerLabel, properties, value);
    }

    /// <summary>
    /// Records a button press as a UI_Button event, keyed by the screen it happened on.
    /// </summary>
    public static void LogUI_ButtonEvent(string screenType, string buttonName)
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();

        properties["ScreenType"] = screenType;
        properties["ButtonName"] = buttonName;

        TransportLayer.AnalyticManager.SendEvent(EventLabel.UIButtonLabel, properties);
    }

}
