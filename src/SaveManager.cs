/*
 * Keeps one SaveState in memory; every public method changes it and then calls Save, which
 * serializes, encrypts and flushes it to PlayerPrefs under one key. The best-value methods (level,
 * score, win streak) and badge unlocking change state only for a higher value or a new index, and
 * save only then. Other classes read state directly through Instance, which stays null until Awake
 * has run.
 */
using UnityEngine;

/// <summary>
/// Holds the player's progress. Loaded once from PlayerPrefs in Awake and written back, encrypted,
/// after every change.
/// </summary>
public class SaveManager : MonoBehaviour
{
    public static SaveManager Instance;

    private const string SaveStateKey = "SaveState";

    [HideInInspector]
    public SaveState state;

    private void Awake()
    {
        Instance = this;

        // With no saved key, a new SaveState with its defaults is used, and nothing is written
        // until the first change.
        if (PlayerPrefs.HasKey(SaveStateKey))
        {
            // Decrypt has to reverse the Encrypt used in Save for this round trip to work.
            state = Helper.Decrypt(PlayerPrefs.GetString(SaveStateKey)).Deserialize<SaveState>();
        }
        else
        {
            state = new SaveState();
        }
    }

    private void Save()
    {
        PlayerPrefs.SetString(SaveStateKey, Helper.Encrypt(state.Serialize()));
        // Writes to disk now instead of waiting for PlayerPrefs to flush on quit.
        PlayerPrefs.Save();
    }

    public void AddInterstitialCount()
    {
        state.interstitialCount++;
        Save();
    }

    public void AddRewardedCount()
    {
        state.rewardedCount++;
        Save();
    }

    public void FinishTutorial()
    {
        state.isTutorialFinished = true;
        Save();
    }

    public void SkipTutorial()
    {
        state.isSkippedTutorial = true;
        Save();
    }

    public void SetTutorialTime(float time)
    {
        state.tutorialTime = time;
        Save();
    }

    public void SetBestLevel(int level)
    {
        // A value equal to or lower than the stored best is ignored and nothing is written.
        if (level > state.bestLevel)
        {
            state.bestLevel = level;
            Save();
        }
    }

    public void SetLastScore(int score)
    {
        state.lastScore = score;
        Save();
    }

    public void SetBestScore(int score)
    {
        if (score > state.bestScore)
        {
            state.bestScore = score;
            Save();
        }
    }

    public void SetBestEatenObjectCountInLevel(int count, int levelIndex)
    {
        // Pads with zeros so levelIndex is valid: with one entry and levelIndex 3, three zeros are
        // added, giving indices 1 to 3.
        while (state.bestEatenObjectCountInLevelList.Count <= levelIndex)
        {
            state.bestEatenObjectCountInLevelList.Add(0);
        }

        if (count > state.bestEatenObjectCountInLevelList[levelIndex])
        {
            state.bestEatenObjectCountInLevelList[levelIndex] = count;
        }
        // Runs even when count is not a new best, so the padding is saved too.
        Save();
    }

    public void AddWinToTotalWins()
    {
        state.totalWinsCount++;
        Save();
    }

    public void SetBestWinStreak(int winStreak)
    {
        if (winStreak > state.bestWinStreak)
        {
            state.bestWinStreak = winStreak;
            Save();
        }
    }

    public void UnlockedBadge(int badgeIndex)
    {
        // A known index is skipped, so each badge appears in the list only once.
        if (!state.unlockedBadgeIndexList.Contains(badgeIndex))
        {
            state.unlockedBadgeIndexList.Add(badgeIndex);
            Save();
        }
    }

    public void SetEquippedNextBadge(int badgeIndex)
    {
        state.equippedBadgeIndex = badgeIndex;
        Save();
    }

    /// <summary>
    /// Badge 0 is the one worn from the start; quests run over 1 to the last badge. Moves to the
    /// next badge not yet unlocked, wrapping back to 1, so a skipped quest comes round again. Once
    /// every badge is unlocked the index stays where it is, so it always points into the list.
    /// </summary>
    public void NextBadgeQuest()
    {
        int badgeCount = GameManager.Instance.gameConfig.badgeQuestList.Count;
        int badgeIndex = state.nextBadgeQuestIndex;

        for (int i = 1; i < badgeCount; i++)
        {
            // With 4 badges, current index 3 and badge 1 unlocked: 3 wraps to 1 (unlocked), then 2
            // is free and becomes next. There are badgeCount - 1 steps, so each of 1 to the last
            // badge is checked once.
            badgeIndex = badgeIndex + 1 < badgeCount ? badgeIndex + 1 : 1;
            if (!state.unlockedBadgeIndexList.Contains(badgeIndex))
            {
                state.nextBadgeQuestIndex = badgeIndex;
                break;
            }
        }
        Save();
    }

    public bool IsUnlockedAllBadges()
    {
        // Starts at 1, so badge 0 never counts; with fewer than two badges this returns true.
        for (int i = 1; i < GameManager.Instance.gameConfig.badgeQuestList.Count; i++)
        {
            if (!state.unlockedBadgeIndexList.Contains(i))
            {
                return false;
            }
        }

        return true;
    }

    public void SetActiveVibration(bool isActive)
    {
        state.isActiveVibration = isActive;
        Save();
    }

    public void SetDefaultSkinColor(int skinColorId)
    {
        state.defaultSkinColorId = skinColorId;
        Save();
    }
}
