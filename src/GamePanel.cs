/*
 * Drives the in-round HUD: a countdown timer labelled with a snake's name and colour, one-time
 * warnings as the round passes 60, 30 and 10 seconds, a final countdown under five seconds,
 * respawn and revive notices, a controls hint, and a leaderboard whose visible slots and width
 * follow the number of living snakes. All motion is done with DOTween sequences and tweens.
 * OnEnable resets the warning banner to its raised, empty state and re-arms the thresholds from
 * GameManager's round timer, so it has to run before SetTimerText gets time values. The threshold
 * banners and the final countdown move the same banner transform, fills and images.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GamePanel : Panel
{
    /// <summary>
    /// Set true by OpenInGameUI and false by CloseInGameUI; nothing in this class reads it.
    /// </summary>
    [HideInInspector] public bool isActiveInGameUI = true;
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI respawnTimerText;
    public TextMeshProUGUI timerNameText;
    public TextMeshProUGUI remainingCountText;
    public TextMeshProUGUI warningTimerText;
    public TextMeshProUGUI earnedBadgeNameText;
    public TextMeshProUGUI controlsAnimationText;
    public TextMeshProUGUI tipText;
    public TextMeshProUGUI playersLeftText;
    public TextMeshProUGUI revivedText;
    public Image timerBackgroundImage;
    public Image timerSkullBackgroundImage;
    public Image warningTimeImage;
    public Image warningTimeBackground;
    public Image earnedBadgeImage;
    public Image timeIconImage;
    public Image controlsAnimationImage;
    public GameObject controlsInfo;
    public GameObject backgroundFilter;
    public GameObject timerParent;
    public GameObject skullObject;
    public GameObject earnedBadgeObject;
    public GameObject tipBannerObject;
    public Transform leaderboard;
    public Transform gainScoreParent;
    public Transform snakeArrowIndicators;
    public Transform idleLeaderboardItems;
    public Transform[] leaderboardPositionArray;
    public RectTransform warningTimeParentRectTransform;
    public RectTransform skullIconRectTransform;
    public RectTransform[] leaderboardPositionRectTransformArray;

    /// <summary>
    /// -1 means no snake is shown yet. SetTimerNameTextAndColor compares against it so that
    /// repeated calls for the same snake do not restart the swap animation.
    /// </summary>
    private int lastSnakeId = -1;
    /// <summary>
    /// Each flag lets its threshold banner fire at most once per enable. OnEnable arms only the
    /// thresholds that lie below the starting round time.
    /// </summary>
    private bool can60sShow;
    private bool can30sShow;
    private bool can10sShow;
    /// <summary>
    /// The banner rests at the higher Y, -380, while hidden and slides down to -520 while shown.
    /// Every slide and fill uses warningTimeAnimTime.
    /// </summary>
    private float warningTimeMaxAnchoredPosY = -380f;
    private float warningTimeMinAnchoredPosY = -520f;
    private float warningTimeAnimTime = 0.2f;
    /// <summary>
    /// Leaderboard slot widths, and the skull icon heights below, are chosen in
    /// DisableEmptyLeaderboardPosition from the alive count.
    /// </summary>
    private float inGameLeaderboardItemMinSizeX = 126f;
    private float inGameLeaderboardItemMaxSizeX = 190f;
    private float skullIconMinAnchoredPosY = -30f;
    private float skullIconMaxAnchoredPosY = 77f;
    /// <summary>
    /// Kept so that a new name swap can kill a scale tween that is still running.
    /// </summary>
    private Tweener timerTweener;
    /// <summary>
    /// Scratch structs. anchoredPosition, sizeDelta and color return copies, so they are edited
    /// here and then assigned back.
    /// </summary>
    private Vector2 tempAnchoredPos;
    private Vector2 tempSizeDelta;
    private Color tempColor;
    private Animator warningImageAnimator;

    private void Awake()
    {
        warningImageAnimator = warningTimeImage.GetComponent<Animator>();
    }

    private void OnEnable()
    {
        // Thresholds are strict. For example, a roundTimer of 45 arms the 30 and 10 banners but
        // not the 60 one, and exactly 60 also skips the 60 banner.
        float roundTimer = GameManager.Instance.roundTimer;
        if (roundTimer > 60)
        {
            can60sShow = true;
            can30sShow = true;
            can10sShow = true;
        }
        else if (roundTimer > 30)
        {
            can60sShow = false;
            can30sShow = true;
            can10sShow = true;
        }
        else if (roundTimer > 10)
        {
            can60sShow = false;
            can30sShow = false;
            can10sShow = true;
        }
        else
        {
            can60sShow = false;
            can30sShow = false;
            can10sShow = false;
        }

        // Shows the level's roundTime. If that is already below an armed threshold, this call
        // fires its banner at once.
        SetTimerText(GameManager.Instance.GetCurrentLevel().roundTime);
        warningTimerText.gameObject.SetActive(false);
        remainingCountText.gameObject.SetActive(false);

        // Zero fills and a raised position keep the banner invisible until a slide-in fills it.
        warningTimeImage.fillAmount = 0;
        timeIconImage.fillAmount = 0;
        warningTimeBackground.fillAmount = 0;

        tempAnchoredPos = warningTimeParentRectTransform.anchoredPosition;
        tempAnchoredPos.y = warningTimeMaxAnchoredPosY;
        warningTimeParentRectTransform.anchoredPosition = tempAnchoredPos;

        tempColor = warningTimerText.color;
        tempColor.a = 0;
        warningTimerText.color = tempColor;
        tempColor = remainingCountText.color;
        tempColor.a = 0;
        remainingCountText.color = tempColor;

        tipBannerObject.transform.localScale = Vector3.zero;

        // The flag is cleared so the badge pops only once. It grows over 0.2s, holds 1.5s, shrinks
        // over 0.2s, then deactivates.
        if (GameManager.Instance.canShowEarnedBadge)
        {
            GameManager.Instance.canShowEarnedBadge = false;
            earnedBadgeObject.transform.localScale = Vector3.zero;
            earnedBadgeObject.SetActive(true);
            earnedBadgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[GameManager.Instance.lastEarnedBadgeIndex]
                .badgeSprite;
            earnedBadgeNameText.text = GameManager.Instance.gameConfig.badgeQuestList[GameManager.Instance.lastEarnedBadgeIndex]
                .badgeName;
            DOTween.Sequence()
                .Append(earnedBadgeObject.transform.DOScale(Vector3.one, 0.2f))
                .Append(earnedBadgeObject.transform.DOScale(Vector3.zero, 0.2f).SetDelay(1.5f))
                .OnComplete(() => { earnedBadgeObject.SetActive(false); });
        }
        else
        {
            earnedBadgeObject.SetActive(false);
        }

        // Resetting lets the first name call of the new round animate, even for the same snake as
        // last round.
        lastSnakeId = -1;
    }

    public void SetTimerNameTextAndColor(string snakeName, Color snakeColor, int snakeId)
    {
        if (lastSnakeId != snakeId)
        {
            lastSnakeId = snakeId;

            // Killing the running tween also discards a pending OnComplete, so only the latest
            // snake's name and colour get applied.
            if (timerTweener != null && timerTweener.IsActive())
            {
                timerTweener.Kill();
            }

            // Shrinks the timer to zero over 0.25s, swaps the text and colours while it is hidden,
            // then grows it back over 0.25s. Names longer than 7 characters are cut, for example
            // "Anaconda1" becomes "Anacond.".
            timerTweener = timerParent.transform.DOScale(0, 0.25f)
                .OnComplete(() =>
                {
                    if (snakeName.Length > 7)
                    {
                        snakeName = string.Format("{0}.", snakeName.Substring(0, 7));
                    }

                    timerNameText.text = snakeName;
                    timerNameText.color = snakeColor;
                    timerBackgroundImage.color = snakeColor;
                    timerSkullBackgroundImage.color = snakeColor;
                    timerTweener = timerParent.transform.DOScale(1, 0.25f);
                });
        }
    }

    public void SetTimerText(float time)
    {
        // The cast truncates toward zero and then adds one, so 4.3 shows "5", 0.5 shows "1", and
        // 5.0 shows "6".
        timerText.text = ((int) time + 1).ToString();

        // The else-if chain fires at most one banner per call. If the time skips past two armed
        // thresholds, say from 65 to 25, "60" fires now and "30" fires on the next call that is
        // still under 30.
        if (can60sShow && time < 60)
        {
            can60sShow = false;
            RemainingTextAnim("60");
        }
        else if (can30sShow && time < 30)
        {
            can30sShow = false;
            RemainingTextAnim("30");
        }
        else if (can10sShow && time < 10)
        {
            can10sShow = false;
            RemainingTextAnim("10");
        }

        // At zero or below only the countdown text is hidden; the banner fills stay as they are.
        if (time <= 0)
        {
            warningTimerText.gameObject.SetActive(false);
        }
        else if (time < 5)
        {
            // The activeSelf check runs the slide-in once, on entering the final five seconds.
            // Later calls only update the text, for example 3.456 shows "3.46 !".
            if (!warningTimerText.gameObject.activeSelf)
            {
                warningTimerText.gameObject.SetActive(true);
                DOTween.Sequence()
                    .Join(warningTimeParentRectTransform.DOAnchorPosY(warningTimeMinAnchoredPosY, warningTimeAnimTime))
                    .Join(warningTimeImage.DOFillAmount(1, warningTimeAnimTime))
                    .Join(timeIconImage.DOFillAmount(1, warningTimeAnimTime))
                    .Join(warningTimeBackground.DOFillAmount(1, warningTimeAnimTime))
                    .Join(warningTimerText.DOFade(1, warningTimeAnimTime))
                    .OnStart(() =>
                    {
                        // Once the slide-in starts, this pulse scales the text to 1.3 and back
                        // over 0.2s, after a 1s delay, for 4 loops.
                        DOTween.Sequence()
                            .Append(warningTimerText.transform.DOScale(1.3f, 0.1f))
                            .Append(warningTimerText.transform.DOScale(1, 0.1f))
                            .SetDelay(1).SetLoops(4);
                    })
                    .OnComplete(() => { warningImageAnimator.Play(0); });

            }

            warningTimerText.text = string.Format("{0:0.00} !", time);
        }
    }

    /// <summary>
    /// Slides the banner down with the text fading in, holds for 3s, then slides back up while
    /// emptying the fills. showWarningIcon picks the warning image, used for thresholds, or the
    /// clock icon, used by OpenInGameUI for the round length.
    /// </summary>
    private void RemainingTextAnim(string text, bool showWarningIcon = true)
    {
        // Alpha is zeroed first so each use starts its fade from invisible, even if an earlier run
        // left the text visible.
        tempColor = remainingCountText.color;
        tempColor.a = 0;
        remainingCountText.color = tempColor;

        remainingCountText.text = text;
        remainingCountText.gameObject.SetActive(true);
        if (showWarningIcon)
        {
            warningTimeImage.gameObject.SetActive(true);
            timeIconImage.gameObject.SetActive(false);
        }
        else
        {
            warningTimeImage.gameObject.SetActive(false);
            timeIconImage.gameObject.SetActive(true);
        }

        DOTween.Sequence()
            .Join(warningTimeParentRectTransform.DOAnchorPosY(warningTimeMinAnchoredPosY, warningTimeAnimTime))
            .Join(warningTimeImage.DOFillAmount(1, warningTimeAnimTime))
            .Join(timeIconImage.DOFillAmount(1, warningTimeAnimTime))
            .Join(warningTimeBackground.DOFillAmount(1, warningTimeAnimTime))
            .Join(remainingCountText.DOFade(1, warningTimeAnimTime))
            .OnComplete(() =>
            {
                if (showWarningIcon)
                {
                    warningImageAnimator.Play(0);
                }

                // Both the deactivation and the slide-out are timed 3s after the slide-in
                // completes.
                DOVirtual.DelayedCall(3, () => { remainingCountText.gameObject.SetActive(false); });
                DOTween.Sequence()
                    .Join(warningTimeParentRectTransform.DOAnchorPosY(warningTimeMaxAnchoredPosY, warningTimeAnimTime))
                    .Join(warningTimeImage.DOFillAmount(0, warningTimeAnimTime))
                    .Join(timeIconImage.DOFillAmount(0, warningTimeAnimTime))
                    .Join(warningTimeBackground.DOFillAmount(0, warningTimeAnimTime))
                    .Join(remainingCountText.DOFade(0, warningTimeAnimTime))
                    .SetDelay(3);
            });
    }

    public void StartRevivedTextAnim(string snakeName, Color snakeColor)
    {
        // Names over 15 characters are cut and marked with a dot before " revived".
        if (snakeName.Length > 15)
        {
            revivedText.text = string.Format("{0}. revived", snakeName.Substring(0, 15));
        }
        else
        {
            revivedText.text = string.Format("{0} revived", snakeName);
        }

        revivedText.transform.localScale = Vector3.zero;
        revivedText.color = snakeColor;
        revivedText.gameObject.SetActive(true);
        // Pops in over 0.2s, holds 2s, shrinks over 0.2s, then deactivates.
        DOTween.Sequence()
            .Append(revivedText.transform.DOScale(1, 0.2f))
            .Append(revivedText.transform.DOScale(0, 0.2f).SetDelay(2))
            .OnComplete(() => { revivedText.gameObject.SetActive(false); });
    }

    public void ActiveRespawnTimerText(bool active)
    {
        respawnTimerText.gameObject.SetActive(active);
        if (active)
        {
            // The players-left line appears only while currentLevelCount is at most the number of
            // configured levels. It counts GameManager.snakeList.
            if (GameManager.Instance.currentLevelCount <= GameManager.Instance.gameConfig.levels.Length)
            {
                playersLeftText.text = string.Format("{0} players left!", GameManager.Instance.snakeList.Count);
                playersLeftText.gameObject.SetActive(true);
            }
        }
        else
        {
            playersLeftText.gameObject.SetActive(false);
        }
    }

    public void SetRespawnTimerText(float time)
    {
        // Rounds up, so 2.1 shows "3" and 0 shows "0".
        respawnTimerText.text = Mathf.Ceil(time).ToString();
    }

    public void OpenControlsInfo()
    {
        // Both alphas are zeroed before activation so the 0.2s fade-in starts from invisible.
        tempColor = controlsAnimationText.color;
        tempColor.a = 0;
        controlsAnimationText.color = tempColor;
        tempColor = controlsAnimationImage.color;
        tempColor.a = 0;
        controlsAnimationImage.color = tempColor;
        controlsInfo.SetActive(true);
        DOTween.Sequence()
            .Append(controlsAnimationText.DOFade(1, 0.2f))
            .Join(controlsAnimationImage.DOFade(1, 0.2f));
    }

    public void CloseControlsInfo()
    {
        // Deactivation waits for the fade-out to finish.
        DOTween.Sequence()
            .Append(controlsAnimationText.DOFade(0, 0.2f))
            .Join(controlsAnimationImage.DOFade(0, 0.2f))
            .OnComplete(() => { controlsInfo.SetActive(false); });
    }

    public void OpenInGameUI()
    {
        isActiveInGameUI = true;
        leaderboard.gameObject.SetActive(true);
        // The timer stays at zero scale until SetTimerNameTextAndColor gets a new snake id and
        // grows it.
        timerParent.transform.localScale = Vector3.zero;
        timerParent.SetActive(true);
        tipBannerObject.transform.DOScale(0, 0.2f);
        // Announces the full round length with the clock icon instead of the warning icon.
        RemainingTextAnim(GameManager.Instance.roundTimer.ToString(), false);
    }

    public void CloseInGameUI()
    {
        isActiveInGameUI = false;
        leaderboard.gameObject.SetActive(false);
        timerParent.transform.localScale = Vector3.zero;

        // No tip is shown once currentLevelCount reaches the last level index. Otherwise
        // Random.Range's exclusive upper bound picks any tip index.
        if (GameManager.Instance.currentLevelCount > GameManager.Instance.gameConfig.levels.Length - 1)
        {
            tipBannerObject.transform.DOScale(0, 0.2f);
        }
        else
        {
            tipText.text = GameManager.Instance.gameConfig.tipTextArray[
                UnityEngine.Random.Range(0, GameManager.Instance.gameConfig.tipTextArray.Length)];
            tipBannerObject.transform.DOScale(1, 0.2f);
        }
    }

    public void OpenUIForNextLevel()
    {
        backgroundFilter.SetActive(false);
    }

    public void SetActiveAllLeaderboardPositionItems(bool isActive)
    {
        for (int i = 0; i < leaderboardPositionArray.Length; i++)
        {
            leaderboardPositionArray[i].gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Shows the top aliveSnakeCount - 1 slots plus the last slot, all at one width. For example,
    /// with 4 alive and 6 slots, slots 0–2 and 5 appear at width 190 with the skull at Y 77. With 2
    /// alive, slots 0 and 5 appear at width 126 with the skull lowered to -30. Counts above 5 use
    /// width 126, and 0 or 1 shows only the last slot.
    /// </summary>
    public void DisableEmptyLeaderboardPosition(int aliveSnakeCount)
    {
        SetActiveAllLeaderboardPositionItems(false);

        float tempSizeDeltaX = inGameLeaderboardItemMinSizeX;
        tempAnchoredPos = skullIconRectTransform.anchoredPosition;
        tempAnchoredPos.y = skullIconMaxAnchoredPosY;
        
        if (aliveSnakeCount <= 2)
        {
            tempAnchoredPos.y = skullIconMinAnchoredPosY;
        }
        else if (aliveSnakeCount <= 5)
        {
            tempSizeDeltaX = inGameLeaderboardItemMaxSizeX;
        }

        skullIconRectTransform.anchoredPosition = tempAnchoredPos;

        // Height is taken from slot 0, so every resized slot keeps that height and only its width
        // changes.
        tempSizeDelta = leaderboardPositionRectTransformArray[0].sizeDelta;
        tempSizeDelta.x = tempSizeDeltaX;
        for (int i = 0; i < aliveSnakeCount - 1; i++)
        {
            leaderboardPositionRectTransformArray[i].sizeDelta = tempSizeDelta;
            leaderboardPositionArray[i].gameObject.SetActive(true);
        }
        leaderboardPositionRectTransformArray[leaderboardPositionArray.Length - 1].sizeDelta = tempSizeDelta;
        leaderboardPositionArray[leaderboardPositionArray.Length - 1].gameObject.SetActive(true);
    }
}
