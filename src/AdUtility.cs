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

    private static string GetMediation( string unitId )
    {
        string mediation = string.Empty;

        foreach( MoPubAdManagerConfig.AdInfo adInfo in TransportLayer.MoPubAdManagerConfig.InterstitialAdUnits )
        {
            if( adInfo.id.Equals( unitId ) )
            {
                mediation = "mopub";
                return mediation;
            }
        }

        foreach( MoPubAdManagerConfig.AdInfo adInfo in TransportLayer.MoPubAdManagerConfig.RewardedAdUnits )
        {
            if( adInfo.id.Equals( unitId ) )
            {
                mediation = "mopub";
                return mediation;
            }
        }

        if( TransportLayer.UnityAdsManagerConfig.interstitialPlacement.Equals( unitId ) )
        {
            mediation = "unity_direct";
            return mediation;
        }

        if( TransportLayer.UnityAdsManagerConfig.rewardedPlacement.Equals( unitId ) )
        {
            mediation = "unity_direct";
            return mediation;
        }

        return mediation;
    }
}
