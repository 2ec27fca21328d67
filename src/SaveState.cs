/*
 * Holds one player's persisted progress, settings and counters as a serializable plain object.
 */
using System.Collections.Generic;

[System.Serializable]
public class SaveState
{
    /// <summary>
    /// First play and vibration default to true, so a fresh state starts with both enabled.
    /// </summary>
    public bool isFirstPlay = true;
    public bool isActiveVibration = true;
    public int bestScore;
    public int lastScore;
    public int bestWinStreak;
    public int bestLevel ;
    public int totalWinsCount;
    public bool facebookLiked;
    public bool twitterFollowed;
    public bool youtubeSubscribed;
    public bool instagramFollowed;
    public bool isTutorialFinished;
    public bool isSkippedTutorial;
    public int defaultSkinColorId;
    public int rewardedCount;
    public int interstitialCount;
    public int socialButtonNextId;
    public int equippedBadgeIndex;
    /// <summary>
    /// Badge quest indexing starts at 1 in a new state while equippedBadgeIndex starts at 0; both
    /// lists start empty rather than null.
    /// </summary>
    public int nextBadgeQuestIndex = 1;
    public float tutorialTime;
    public List<int> unlockedBadgeIndexList = new List<int>();
    public List<int> bestEatenObjectCountInLevelList = new List<int>();
}
