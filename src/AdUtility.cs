/*
 * Turns ad results into saved counters and tracking events: an interstitial counts once it closes,
 * a rewarded ad once it grants the reward, and each tracked event carries a mediation label found
 * by looking the unit ID up in the configured ad units.
 */
using DalraVo.TransportLayer;

public class AdUtility
{
    public const string Revive = "revive";
    public const string ClaimBadge = "claimBadge";

    public static void HandleInterstitialAdShow(string unitId, AdResult result)
    {
        if (result == AdResult.CLOSE)
        {
            SaveManager.Instance.AddInterstitialCount();

            AppTrackingAnalyticUtility.InterstitialAdEvent( GetMediation( unitId ) );
        }
    }

    public static void HandleRewardedAdShow(string unitId, string from, AdResult result)
    {
        if (result == AdResult.REWARD)
        {
            SaveManager.Instance.AddRewardedCount();

            AppTrackingAnalyticUtility.RewardedAdEvent( GetMediation( unitId ) );
        }
    }

    /// <summary>
    /// Checks the interstitial unit list, the rewarded unit list, then the two direct placements,
    /// and returns the label of the first match; an ID found nowhere yields an empty string, which
    /// is still sent as the mediation parameter.
    /// </summary>
    private static string GetMediation( string unitId )
    {
        foreach( MoPubAdManagerConfig.AdInfo adInfo in TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits )
        {
            if( adInfo.id.Equals( unitId ) )
            {
                return "mopub";
            }
        }

        foreach( MoPubAdManagerConfig.AdInfo adInfo in TransportLayer.MoPubAdManagerConfig.RewardedAdUnits )
        {
            if( adInfo.id.Equals( unitId ) )
            {
                return "mopub";
            }
        }

        if( TransportLayer.UnityAdsManagerConfig.interstitialPlacement.Equals( unitId ) )
        {
            return "unity_direct";
        }

        if( TransportLayer.UnityAdsManagerConfig.rewardedPlacement.Equals( unitId ) )
        {
            return "unity_direct";
        }

        return string.Empty;
    }
}
