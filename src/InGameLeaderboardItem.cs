/*
 * Drives one live leaderboard bar for a snake during play. SetSnake assigns the snake and its
 * colors. In the GAME state, each Update formats the score, finds the snake's rank in the game
 * manager's listed ids and eases the bar and score label toward a height taken from that rank and
 * score. When the rank changes, CheckAndSetForNewParent moves the item into the matching slot of
 * the game panel's position array and tweens its offsets to zero. SetParentToIdleLeaderboard parks
 * the item in the idle container.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class InGameLeaderboardItem : MonoBehaviour
{
    public RectTransform barRectTransform, scoreRectTransform;
    public TextMeshProUGUI scoreShadowText, scoreText;
    public Image barFrontImage, barBottomImage, hiddenBarImage;
    public GameObject playerIndicatorObject;
    [HideInInspector]
    public Snake mySnake;
    private Transform thisTransform;
    private RectTransform thisRectTransform;
    private int lastPlacementId;
    private int placementId, realPlacementId;
    string scoreString;
    private int maxFontSize = 66;
    private int minFontSize = 46;
    private Vector2 barAnchoredPos;
    /// <summary>
    /// These are the bar heights for last and first place, and middle ranks are interpolated
    /// between 220 and 30.
    /// </summary>
    private Vector2 lastItemAnchoredPos = new Vector2(0f, 220f);
    private Vector2 firstItemAnchoredPos = new Vector2(0f, 30f);
    /// <summary>
    /// Update rewrites only y, so x stays at -8.
    /// </summary>
    private Vector2 scoreAnchoredPos = new Vector2(-8f, 0f);
    private Sequence positionSequence;
    private float positionAnimTime = 0.5f;

    void Awake()
    {
        thisTransform = transform;
        thisRectTransform = GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // No placement equals -1, so the first check always reparents.
        lastPlacementId = -1;
        placementId = 0;
        realPlacementId = 0;
        // Waits 0.01 seconds while ignoring time scale, then snaps into the current placement's
        // slot with an animation time of 0.
        DOVirtual.DelayedCall(0.01f, delegate
        {
            CheckAndSetForNewParent(0f);
        }, true);
    }

    void Update()
    {
        if (GameManager.Instance.gameState == GameManager.GameState.GAME)
        {
            // Scores are shortened by digit count, truncating rather than rounding: 1234 gives
            // 1.2k, 12345 gives 12k, 123456 gives 123k, 1234567 gives 1.2M and 12345678 gives
            // 12.3M. Scores of up to 3 digits, or of 9 or more, stay as they are.
            scoreString = mySnake.score.ToString();
            if (scoreString.Length == 4)
            {
                scoreString = scoreString.Substring(0, 2);
                scoreString = scoreString.Insert(1, ".") + "k";
            }
            else if (scoreString.Length == 5)
            {
                scoreString = scoreString.Substring(0, 2) + "k";
            }
            else if (scoreString.Length == 6)
            {
                scoreString = scoreString.Substring(0, 3) + "k";
            }
            else if (scoreString.Length == 7)
            {
                scoreString = scoreString.Substring(0, 2);
                scoreString = scoreString.Insert(1, ".") + "M";
            }
            else if (scoreString.Length == 8)
            {
                scoreString = scoreString.Substring(0, 3);
                scoreString = scoreString.Insert(2, ".") + "M";
            }

            scoreText.text = scoreString;
            scoreShadowText.text = scoreString;
            placementId = GameManager.Instance.listedIds.IndexOf(mySnake.id);
            realPlacementId = placementId;
            // The last listed snake takes the last slot of the position array even when fewer
            // snakes are listed than there are slots. realPlacementId keeps the true rank for font
            // sizing.
            if (placementId == GameManager.Instance.listedIds.Count - 1)
            {
                placementId = UIManager.Instance.gamePanel.leaderboardPositionArray.Length - 1;
            }

            if (placementId == 0)//First place
            {
                barAnchoredPos = firstItemAnchoredPos;
                scoreAnchoredPos.y = 0f;
            }
            else if (placementId == UIManager.Instance.gamePanel.leaderboardPositionArray.Length - 1)//Last place
            {
                // Once the level count reaches the number of configured levels, the last-place bar
                // sits halfway, at 110, with the score at 72.5.
                if (GameManager.Instance.currentLevelCount >= GameManager.Instance.gameConfig.levels.Length)
                {
                    barAnchoredPos = lastItemAnchoredPos / 2f;
                    scoreAnchoredPos.y = 145f / 2f;
                }
                else
                {
                    barAnchoredPos = lastItemAnchoredPos;
                    scoreAnchoredPos.y = 145f;
                }
            }
            else if (mySnake.score <= 0)
            {
                barAnchoredPos = lastItemAnchoredPos;
                scoreAnchoredPos.y = 145f;
            }
            else//Other places
            {
                // Linear map from score to height: with first 1000, last 0 and mine 500, y = 190 /
                // 1000 * 500 + 30 = 125. Equal first and last scores divide by 1: y = firstY.
                barAnchoredPos.y = (lastItemAnchoredPos.y - firstItemAnchoredPos.y) / Mathf.Max(1, GameManager.Instance.listedScores[0] - GameManager.Instance.listedScores[GameManager.Instance.listedScores.Count - 1]) *//Between lastY and firstY, divided by score difference between first place and last place.
                    (GameManager.Instance.listedScores[0] - mySnake.score) + firstItemAnchoredPos.y;//(firstScore - mySnakeScore) + firstItemY

                // The score label sits at half the bar height.
                scoreAnchoredPos.y = barAnchoredPos.y / 2f;
            }

            // This is frame-based easing: each frame closes deltaTime × 5 of the gap, which is
            // about 8% at 60 fps.
            barRectTransform.anchoredPosition = Vector2.Lerp(barRectTransform.anchoredPosition, barAnchoredPos, Time.deltaTime * 5f);
            scoreRectTransform.anchoredPosition = Vector2.Lerp(scoreRectTransform.anchoredPosition, scoreAnchoredPos, Time.deltaTime * 5f);

            // This does nothing unless the rank has changed since the last call.
            CheckAndSetForNewParent(positionAnimTime);
        }
    }

    /// <summary>
    /// This must run before Update reaches the GAME state, because Update reads mySnake. Colors
    /// come from the snake's property entry, and the indicator shows only on the player's own
    /// snake.
    /// </summary>
    public void SetSnake(Snake snake)
    {
        mySnake = snake;
        barFrontImage.color = GameManager.Instance.snakeProperties[mySnake.snakePropertyIndex].leaderboardFrontColor;
        barBottomImage.color = GameManager.Instance.snakeProperties[mySnake.snakePropertyIndex].leaderboardBottomColor;
        hiddenBarImage.color = GameManager.Instance.snakeProperties[mySnake.snakePropertyIndex].leaderboardFrontColor;

        if (mySnake.id == GameManager.Instance.player.id)
        {
            playerIndicatorObject.SetActive(true);
        }
        else
        {
            playerIndicatorObject.SetActive(false);
        }
    }

    public void CheckAndSetForNewParent(float animTime)
    {
        if (lastPlacementId != placementId)
        {
            lastPlacementId = placementId;
            thisTransform.SetParent(UIManager.Instance.gamePanel.leaderboardPositionArray[placementId]);
            // As the first child of its slot, the item is drawn behind any siblings that come
            // after it.
            thisTransform.SetAsFirstSibling();
            // Font shrinks linearly from 66 on first to 46 on last; with 5 snakes, third place
            // gets 66 - 20 / 4 * 2 = 56. A single listed snake divides by 1 and gets 66.
            scoreText.fontSize = maxFontSize - ((float)(maxFontSize - minFontSize) / Mathf.Max(1, GameManager.Instance.listedIds.Count - 1) * realPlacementId);
            scoreShadowText.fontSize = scoreText.fontSize;

            // Killing the previous sequence stops two tweens from writing the same offsets.
            if (positionSequence != null)
            {
                positionSequence.Kill();
            }

            // Both offsets move to zero over animTime, so the rect matches its anchors in the new
            // slot. An animTime of 0, as passed from OnEnable, makes this a snap.
            positionSequence = DOTween.Sequence().
                Append(DOTween.To(() => thisRectTransform.offsetMin, x => thisRectTransform.offsetMin = x, Vector2.zero, animTime)).
                Join(DOTween.To(() => thisRectTransform.offsetMax, x => thisRectTransform.offsetMax = x, Vector2.zero, animTime));
        }
    }

    public void SetParentToIdleLeaderboard()
    {
        // Here the offsets are zeroed at once, without a tween.
        thisTransform.SetParent(UIManager.Instance.gamePanel.idleLeaderboardItems);
        thisRectTransform.offsetMin = Vector2.zero;
        thisRectTransform.offsetMax = Vector2.zero;
    }
}
