// Stand-in for the maker's SDK (DalraVo.TransportLayer): ads, analytics, app tracking, rating and notifications. No network:
// each call prints one console line, also kept in TransportLayer.Log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DalraVo.TransportLayer
{
    public enum AdResult
    {
        CLOSE,
        REWARD
    }

    // The game only passes the default value.
    public enum AnalyticPlatform
    {
    }

    public enum AdPosition
    {
        BottomCenter
    }

    public enum BannerType
    {
        Size320x50
    }

    public class AppTrackingEvent
    {
        public readonly string token;
        public readonly List<KeyValuePair<string, string>> callbackParameters = new List<KeyValuePair<string, string>>();

        public AppTrackingEvent(string eventToken)
        {
            token = eventToken;
        }

        public void addCallbackParameter(string key, string value)
        {
            callbackParameters.Add(new KeyValuePair<string, string>(key, value));
        }
    }

    public class MoPubAdManagerConfig
    {
        public class AdInfo
        {
            public string id;
        }

        public List<AdInfo> BannerAdUnits = new List<AdInfo> { new AdInfo { id = "banner-unit" } };
        public List<AdInfo> InterstitialAdUnits = new List<AdInfo> { new AdInfo { id = "interstitial-unit" } };
        public List<AdInfo> RewardedAdUnits = new List<AdInfo> { new AdInfo { id = "rewarded-unit" } };
    }

    public class TransportLayer
    {
        public static readonly TransportLayer Instance = new TransportLayer();

        public static readonly MoPubAdManagerConfig MoPubAdManagerConfig = new MoPubAdManagerConfig();

        // Every printed line, oldest first.
        public static readonly List<string> Log = new List<string>();

        public void InitializeNotificationManager()
        {
            Print("[notifications] initialized");
        }

        internal static void Print(string line)
        {
            Log.Add(line);
            Console.WriteLine(line);
        }

        // Engine.Reset: no handlers, no ads ready, empty log.
        internal static void ResetAll()
        {
            AdManager.Reset();
            Log.Clear();
        }

        public static class UnityAdsManagerConfig
        {
            public static readonly string interstitialPlacement = "interstitial-placement";
            public static readonly string rewardedPlacement = "rewarded-placement";
        }

        // An ad is ready once requested and used up when shown; showing raises its event at once (a rewarded video
        // is always watched to the end).
        public static class AdManager
        {
            private static readonly HashSet<string> readyInterstitials = new HashSet<string>();
            private static readonly HashSet<string> readyRewardedVideos = new HashSet<string>();

            public static event Action<string, AdResult> OnInterstitialShowEvent;
            public static event Action<string, string, AdResult> OnRewardedVideoShowEvent;

            internal static void Reset()
            {
                readyInterstitials.Clear();
                readyRewardedVideos.Clear();
                OnInterstitialShowEvent = null;
                OnRewardedVideoShowEvent = null;
            }

            public static void CreateBanner(string adUnitId, AdPosition position, BannerType bannerType)
            {
                Print("[ads] banner created");
            }

            public static void RequestInterstitialAd(string adUnitId)
            {
                readyInterstitials.Add(adUnitId);
                Print("[ads] interstitial requested");
            }

            public static bool IsInterstitialReady(string adUnitId)
            {
                bool ready = readyInterstitials.Contains(adUnitId);
                Print("[ads] interstitial ready: " + ready);
                return ready;
            }

            public static void ShowInterstitialAd(string adUnitId)
            {
                if (!readyInterstitials.Remove(adUnitId))
                {
                    Print("[ads] interstitial not ready");
                    return;
                }
                Print("[ads] interstitial shown");
                OnInterstitialShowEvent?.Invoke(adUnitId, AdResult.CLOSE);
            }

            public static void RequestRewardedVideo(string adUnitId)
            {
                readyRewardedVideos.Add(adUnitId);
                Print("[ads] rewarded requested");
            }

            public static bool HasRewardedVideo(string adUnitId)
            {
                bool ready = readyRewardedVideos.Contains(adUnitId);
                Print("[ads] rewarded ready: " + ready);
                return ready;
            }

            public static void ShowRewardedVideo(string adUnitId, string from)
            {
                if (!readyRewardedVideos.Remove(adUnitId))
                {
                    Print("[ads] rewarded not ready: " + from);
                    return;
                }
                Print("[ads] rewarded shown: " + from);
                OnRewardedVideoShowEvent?.Invoke(adUnitId, from, AdResult.REWARD);
            }
        }

        public static class AnalyticManager
        {
            public static void SendEvent(string eventName, params AnalyticPlatform[] platforms)
            {
                Print("[analytics] " + eventName);
            }

            public static void SendEvent(string eventName, float value)
            {
                Print("[analytics] " + eventName + " value=" + value);
            }

            public static void SendEvent(string eventName, Dictionary<string, object> properties)
            {
                Print("[analytics] " + eventName + " " + Format(properties.Select(p => p.Key + "=" + p.Value)));
            }

            public static void SendEvent(string eventName, Dictionary<string, object> properties, float value)
            {
                Print("[analytics] " + eventName + " " + Format(properties.Select(p => p.Key + "=" + p.Value)) + " value=" + value);
            }
        }

        public static class AppTrackingManager
        {
            public static void TrackEvent(AppTrackingEvent appTrackingEvent)
            {
                string line = "[tracking] " + appTrackingEvent.token;
                if (appTrackingEvent.callbackParameters.Count > 0)
                {
                    line += " " + Format(appTrackingEvent.callbackParameters.Select(p => p.Key + "=" + p.Value));
                }
                Print(line);
            }
        }

        public static class RatingSystem
        {
            public static void Rate(bool showNativePopup)
            {
                Print("[rating] rate (native popup: " + showNativePopup + ")");
            }
        }

        private static string Format(IEnumerable<string> pairs)
        {
            return "{" + string.Join(", ", pairs) + "}";
        }
    }
}
