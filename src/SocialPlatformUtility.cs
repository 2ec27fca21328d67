/*
 * Holds leaderboard IDs and maps each one to the player's saved best level, best score or total
 * wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialPlatformUtility : MonoBehaviour
{
    public static readonly string MaxLevelLeaderboardID = string.Empty;
    public static readonly string TotalWinsLeaderboardID = string.Empty;
    public static readonly string ScoreLeaderboardID = string.Empty;

    /// <summary>
    /// Rebuilt from the current save state on every read, with the int values widened to long.
    /// </summary>
    private static Dictionary<string,long> SocialPlatformDictionary
    {
        get
        {
            return new Dictionary<string, long>
            {
                { MaxLevelLeaderboardID, SaveManager.Instance.state.bestLevel },
                { ScoreLeaderboardID, SaveManager.Instance.state.bestScore},
                { TotalWinsLeaderboardID, SaveManager.Instance.state.totalWinsCount }
            };
        }
    }
    
    public static void SocialPlatformManager_AuthenticateCallback( bool success ) { }
}
