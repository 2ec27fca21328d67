/*
 * Shows one snake's bar on the level-completed leaderboard. OnEnable resets the bar to zero
 * height. SetProperties then sets the color, name and score and picks a target height from the
 * snake's rank and score. It also plays a one-second animation that grows the bar, moves it and
 * the score label into place and counts the score up from zero. The player indicator is positioned
 * for each rank but shown only through SetActivePlayerIndicator.
 */
using UnityEngine;
using TMPro;
using DG.Tweening;
using UnityEngine.UI;

public class LevelCompletedLeaderboardItem : MonoBehaviour
{
    public RectTransform barRectTransform, scoreRectTransform;
    public TextMeshProUGUI nameText, nameShadowText, scoreText;
    public Image barFrontImage, barBottomImage;
    public GameObject playerIndicatorObject;
    [HideInInspector]
    public int snakeId;
    private RectTransform thisRectTransform, playerIndicatorRectTransform;
    private int realPlacementId;
    string scoreString;
    private int maxScoreFontSize = 66;
    private int minScoreFontSize = 46;
    private int maxNameFontSize = 40;
    private int minNameFontSize = 26;
    private Vector2 barAnchoredPos;
    private Vector2 lastItemAnchoredPos = new Vector2(0f, 330f);
    private Vector2 scoreAnchoredPos = Vector2.zero;
    private Vector2 barScale = Vector2.one;
    private float animTime = 1f;
    /// <summary>
    /// These offsets are subtracted from the bar's y for last or zero-score entries and for first
    /// place, respectively.
    /// </summary>
    private float playerIndicatorOffsetForSkull = 120f;
    private float playerIndicatorOffsetForCrown = 40f;

    void Awake()
    {
        thisRectTransform = GetComponent<RectTransform>();
        playerIndicatorRectTransform = playerIndicatorObject.GetComponent<RectTransform>();
    }

    void OnEnable()
    {
        // The bar starts flattened and the label starts at 330, so every SetProperties call
        // animates from the same start.
        barScale.y = 0f;
        barRectTransform.localScale = barScale;

        scoreAnchoredPos.y = 330f;
        scoreRectTransform.anchoredPosition = scoreAnchoredPos;

        barAnchoredPos.y = 0f;
        barRectTransform.anchoredPosition = barAnchoredPos;

        thisRectTransform.offsetMin = Vector2.zero;
        thisRectTransform.offsetMax = Vector2.zero;

        SetActivePlayerIndicator(false);

        transform.SetAsFirstSibling();
        transform.localScale = Vector3.one;
    }

    public void SetProperties(int snakePropertyIndex, int snakeScore, string snakeName, int snakeId, int placementId)
    {
        realPlacementId = placementId;
        this.snakeId = snakeId;
        barFrontImage.color = GameManager.Instance.snakeProperties[snakePropertyIndex].leaderboardFrontColor;
        barBottomImage.color = GameManager.Instance.snakeProperties[snakePropertyIndex].leaderboardBottomColor;

        // A name of more than 7 characters shows its first 7 followed by a dot.
        if (snakeName.Length > 7)
        {
            snakeName = snakeName.Substring(0, 7) + ".";
        }

        nameText.text = snakeName;
        nameShadowText.text = snakeName;

        SetScoreText(snakeScore);

        // The last listed snake is drawn in the last slot, while realPlacementId keeps its true
        // rank for font sizes.
        if (placementId == GameManager.Instance.listedIds.Count - 1)
        {
            placementId = UIManager.Instance.gamePanel.leaderboardPositionArray.Length - 1;
        }

        if (placementId == 0)//First place
        {
            barAnchoredPos = Vector2.zero;
            playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y - playerIndicatorOffsetForCrown);
        }
        else if (placementId == UIManager.Instance.gamePanel.leaderboardPositionArray.Length - 1)//Last place
        {
            // After the final configured level, last place sits halfway, at 165.
            if (GameManager.Instance.currentLevelCount >= GameManager.Instance.gameConfig.levels.Length)
            {
                barAnchoredPos = lastItemAnchoredPos / 2f;
            }
            else
            {
                barAnchoredPos = lastItemAnchoredPos;
            }
            playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y - playerIndicatorOffsetForSkull);
        }
        else if (snakeScore <= 0)
        {
            barAnchoredPos = lastItemAnchoredPos;
            playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y - playerIndicatorOffsetForSkull);
        }
        else//Other places
        {
            // Height grows from 0 for first place up to 330: with first 1000, last 0 and score
            // 250, y = 330 / 1000 * 750 = 247.5. Equal first and last scores divide by 1: y = 0.
            barAnchoredPos.y = lastItemAnchoredPos.y / //Between 0f and lastY
                Mathf.Max(1, GameManager.Instance.listedScores[0] - GameManager.Instance.listedScores[GameManager.Instance.listedScores.Count - 1]) *//Divided by score difference between first place and last place.
                (GameManager.Instance.listedScores[0] - snakeScore);//(firstScore - snakeScore)
            // For middle ranks the indicator sits at the bar's height with no offset.
            playerIndicatorRectTransform.anchoredPosition = new Vector2(0f, barAnchoredPos.y);
        }

        // The score label sits halfway up the bar, as in the in-game bar.
        scoreAnchoredPos.y = barAnchoredPos.y / 2f;

        // Linear sizes, score from 66 down to 46 and name from 40 down to 26, by the real
        // placement; a single listed snake divides by 1 and gets the largest.
        scoreText.fontSize = maxScoreFontSize - (((float)maxScoreFontSize - minScoreFontSize) / Mathf.Max(1, GameManager.Instance.listedIds.Count - 1) * realPlacementId);
        nameText.fontSize = maxNameFontSize - (((float)maxNameFontSize - minNameFontSize) / Mathf.Max(1, GameManager.Instance.listedIds.Count - 1) * realPlacementId);
        nameShadowText.fontSize = nameText.fontSize;

        // A captured local is tweened from 0 to the score over the same second as the bar. The
        // sequence's OnUpdate writes it into the text each frame, so the number climbs while the
        // bar grows.
        int tempScore = 0;
        DOTween.To(() => tempScore, x => tempScore = x, snakeScore, animTime);
        DOTween.Sequence().
            Append(barRectTransform.DOScaleY(1f, animTime)).
            Join(barRectTransform.DOAnchorPos(barAnchoredPos, animTime)).
            Join(scoreRectTransform.DOAnchorPos(scoreAnchoredPos, animTime)).
            OnUpdate(delegate { SetScoreText(tempScore); });
    }

    public void SetActivePlayerIndicator(bool isActive)
    {
        playerIndicatorObject.SetActive(isActive);
    }

    private void SetScoreText(int score)
    {
        // Uses the same truncating abbreviation as the in-game bar, so 4 to 8 digits become k or M
        // values such as 12.3M. Only scoreText is written here.
        scoreString = score.ToString();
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
    }
}
