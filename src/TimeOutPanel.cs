/*
 * Runs the end-of-round results panel. Each time it is enabled, it resets every animated element
 * to a start state. It then picks the result text, particles and offer buttons from the game
 * manager's placement and level data, and plays a chain of DOTween sequences. The chain goes:
 * snake sweep and banner, then the level and result text, then pooled leaderboard entries with the
 * trophy and skull, then the buttons slide in and either a claim-badge countdown coroutine or a
 * skip-level heart countdown starts. panelSequence is reassigned at each stage, so
 * KillPanelSequence stops whichever stage is running before a button hands control back to the
 * game manager or to a rewarded video.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using DG.Tweening;
using Firebase.Analytics;
using DalraVo.TransportLayer;

public class TimeOutPanel: Panel
{
	public Button nextLevelButton;

	public Button claimBadgeButton;

	public Button skipLevelButton;

	public Button menuButton;

	public GameObject bannerObject;

	public GameObject hiddenBannerObject;

	public GameObject nextLevelButtonsObject;

	public GameObject menuButtonsObject;

	public GameObject timerObject;

	public GameObject timerWarningObject;

	public GameObject particleCameraObject;

	public GameObject particleImageObject;

	public GameObject starParticle;

	public GameObject rainParticle;

	public GameObject bannerShineObject;

	public GameObject versusWinsIconObject;

	public GameObject versusIconObject;

	public GameObject claimBadgeButtonAndroidDetails;

	public GameObject claimBadgeButtonIOSDetails;

	public GameObject skipLevelButtonAndroidDetails;

	public GameObject skipLevelButtonIOSDetails;

	public TextMeshProUGUI bannerLevelText;

	public TextMeshProUGUI completedText;

	public TextMeshProUGUI timerStaticText;

	public TextMeshProUGUI timerText;

	public TextMeshProUGUI eliminatedText;

	public TextMeshProUGUI nextLevelText;

	public TextMeshProUGUI versusWinsText;

	public TextMeshProUGUI tipText;

	public RectTransform leaderboardParentRectTransform;

	public RectTransform snakeRectTransform;

	public RectTransform bannerShineRectTransform;

	public RectTransform buttonsRectTransform;

	public RectTransform skullIconRectTransform;

	public RectTransform tipBannerRectTransform;

	public Image trophyImage;

	public Image skullImage;

	public Image badgeImage;

	public Image reviveHeartImage;

	public Transform reviveHeartParent;

	public Transform[] leaderboardPositionArray;

	/// <summary>
	/// Public so other code can read or clear it. While it is true, the claim-badge countdown is
	/// not started after the buttons slide in.
	/// </summary>
	[HideInInspector]
	public bool isShowingRatePopup = false;

	/// <summary>
	/// Filled in Awake in the same order as leaderboardPositionArray, so index i refers to the same
	/// slot in both arrays.
	/// </summary>
	private RectTransform[] leaderboardPositionRectTransformArray;
	/// <summary>
	/// Items spawned for the current result. The list is cleared at the start of each leaderboard
	/// build, and the items go back to the pool only through
	/// DeleteAllLevelCompletedLeaderboardItems.
	/// </summary>
	private List<LevelCompletedLeaderboardItem> levelCompletedLeaderboardItemList = new List<LevelCompletedLeaderboardItem>();
	/// <summary>
	/// Non-null and active means the skip-level offer is still counting down. The menu button
	/// checks this before sending dead events.
	/// </summary>
	private Tweener skipLevelCountdownTween;
	private RectTransform bannerLevelTextRectTransform;
	private RectTransform completedTextRectTransform;
	private RectTransform claimBadgeRectTransform;
	private RectTransform eliminatedTextRectTransform;

	//Cache
	private RectTransform particleImageRectTransform;
	private RectTransform bannerRectTransform;
	private RectTransform nextLevelButtonRectTransform;
	private RectTransform mainMenuButtonRectTransform;

	//Fields
	private float snakeAnimTime = 1f;
	private float scaleUpAnimTime = 0.2f;
	private float scaleDownAnimTime = 0.1f;
	private float textScaleUpValue = 1.2f;
	private float imageScaleUpValue = 1.5f;
	/// <summary>
	/// Start X of the button group; the buttons are tweened from here to X 0.
	/// </summary>
	private float leaderboardAnchoredPosOffset = 2000f;
	/// <summary>
	/// Degrees per second around the z axis, read by Update. It starts at shineMaxSpeed (-50) and
	/// is tweened to shineMinSpeed (-5), so the shine spins fast and then slows.
	/// </summary>
	private float shineSpeed;
	private float shineMaxSpeed = -50f;
	private float shineMinSpeed = -5f;
	/// <summary>
	/// These targets are used when the leaderboard moves up to make room for an offer button; the
	/// particle target also gets safeAreaTopPadding added.
	/// </summary>
	private float leaderboardParentLastAnchoredPosY = 735f;
	private float bannerShineMinAnchoredPosY = -680f;
	private float bannerShineMaxAnchoredPosY = -520f;
	private float particleImageMinAnchoredPosY = -200f;
	/// <summary>
	/// Pixel gap between the top of the safe area and the top of the screen. Example: height 2436,
	/// safe height 2318, safe y 34 gives 84.
	/// </summary>
	private float safeAreaTopPadding;
	private float bannerFirstAnchoredPosY = -240f;
	/// <summary>
	/// Slot widths chosen in DisableEmptyLeaderboardPosition from the number of snakes.
	/// </summary>
	private float inGameLeaderboardItemMinSizeX = 126f;
	private float inGameLeaderboardItemMaxSizeX = 190f;
	private float skullIconMinAnchoredPosY = -74f;
	private float skullIconMaxAnchoredPosY = 26f;
	/// <summary>
	/// The tip banner is reset to the max Y and slides to the min Y only when the tip is shown.
	/// </summary>
	private float tipBannerMinAnchoredPosY = -40f;
	private float tipBannerMaxAnchoredPosY = 350f;

	/// <summary>
	/// Scratch fields reused across methods. tempSnake is shared by the leaderboard loop and the
	/// last-place lookup that follows it.
	/// </summary>
	private Snake tempSnake;
	private Sequence panelSequence;
	private Sequence skipLevelHeartbeatSequence;
	private GameObject tempObject;
	private LevelCompletedLeaderboardItem tempLeaderboardItem;
	private Color tempColor;
	private Vector2 tempAnchoredPos;
	/// <summary>
	/// Captured once in Awake, so each show restores the claim button after StartTimerForClaimBadge
	/// has slid it to X -2500.
	/// </summary>
	private Vector2 claimBadgeButtonFirstAnchoredPos;
	private Vector2 tempSizeDelta;
	private Vector2 snakeFirstAnchoredPos = new Vector2(-2001f, 354f);
	private Vector2 snakeLastAnchoredPos = new Vector2(4280f, 650f);
	/// <summary>
	/// Reset in PrepareForAnim. They decide which countdown starts after the buttons arrive, and
	/// the next-level button reads isShowingClaimReward.
	/// </summary>
	private bool isShowingClaimReward = false;
	private bool isShowingSkipLevel = false;

	/// <summary>
	/// Runs once: it wires the buttons and caches components. All per-show state is reset in
	/// PrepareForAnim instead.
	/// </summary>
	private void Awake()
	{
		//Setup buttons.
		nextLevelButton.onClick.AddListener(() =>
		{
			// Killing the current stage first stops its pending callbacks from running after the
			// panel has been closed.
			KillPanelSequence();
			GameManager.Instance.CloseTimeOutPanelForNextLevel();

			AnalyticUtility.SendEvent("UI_Button_LevelCompleted_NextLevel", new AnalyticPlatform[1]);
			AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "NextLevel");

			// PrepareForAnim toggles canShowClaimReward each time the badge offer is considered.
			// When the offer was visible and the flag is now false (the "Last Chance!" state),
			// leaving through next level skips the badge quest.
			if (isShowingClaimReward && !GameManager.Instance.canShowClaimReward)
			{
				GameManager.Instance.SkipBadgeQuest();
			}
		});
		claimBadgeButton.onClick.AddListener(() =>
		{
			KillPanelSequence();

			AnalyticUtility.SendEvent("UI_Button_LevelCompleted_ClaimBadge", new AnalyticPlatform[1]);
			AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "ClaimBadge");

			// The panel is swapped for the empty panel before the rewarded video, and
			// AdUtility.ClaimBadge is passed as the ad callback.
			UIManager.Instance.ShowPanel(Panel.Type.Empty);
			TransportLayer.AdManager.ShowRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, AdUtility.ClaimBadge);
		});
		skipLevelButton.onClick.AddListener(() =>
		{
			KillPanelSequence();
			// Stops the heart countdown too, so its OnComplete (dead events and closing) cannot
			// fire while the video plays.
			KillSkipLevelCountdownTweens();

			AnalyticUtility.SendEvent("UI_Button_LevelCompleted_SkipLevel", new AnalyticPlatform[1]);
			AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "SkipLevel");

			UIManager.Instance.ShowPanel(Panel.Type.Empty);
			TransportLayer.AdManager.ShowRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id, AdUtility.Revive);
		});
		menuButton.onClick.AddListener(() =>
		{
			// An active countdown means the player left before the skip offer expired, so dead
			// events are sent here. When no offer was shown, PrepareForAnim already sent them, and
			// an expired countdown sends them in its own OnComplete.
			if (skipLevelCountdownTween != null && skipLevelCountdownTween.IsActive())
			{
				GameManager.Instance.SendDeadEvents();
			}

			KillPanelSequence();
			KillSkipLevelCountdownTweens();

			AnalyticUtility.SendEvent("UI_Button_LevelCompleted_MainMenu", new AnalyticPlatform[1]);
			AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "MainMenu");

			GameManager.Instance.CloseRevive(true);
		});

		//Fill RectTransform cache
		bannerLevelTextRectTransform = bannerLevelText.GetComponent<RectTransform>();
		completedTextRectTransform = completedText.GetComponent<RectTransform>();
		claimBadgeRectTransform = claimBadgeButton.GetComponent<RectTransform>();
		eliminatedTextRectTransform = eliminatedText.GetComponent<RectTransform>();
		particleImageRectTransform = particleImageObject.GetComponent<RectTransform>();
		bannerRectTransform = bannerObject.GetComponent<RectTransform>();
		nextLevelButtonRectTransform = nextLevelButton.GetComponent<RectTransform>();
		mainMenuButtonRectTransform = menuButton.GetComponent<RectTransform>();

		// Both slot arrays must cover the same slots; the cache is sized from
		// leaderboardPositionArray.
		leaderboardPositionRectTransformArray = new RectTransform[leaderboardPositionArray.Length];
		for (int i = 0; i < leaderboardPositionRectTransformArray.Length; i++)
		{
			leaderboardPositionRectTransformArray[i] = leaderboardPositionArray[i].GetComponent<RectTransform>();
		}

		claimBadgeButtonFirstAnchoredPos = claimBadgeRectTransform.anchoredPosition;

		// The Android detail objects are shown and the iOS ones hidden unconditionally, whatever
		// the platform.
		claimBadgeButtonAndroidDetails.SetActive(true);
		claimBadgeButtonIOSDetails.SetActive(false);

		skipLevelButtonAndroidDetails.SetActive(true);
		skipLevelButtonIOSDetails.SetActive(false);

		// GetSafeArea is called twice, once for height and once for y.
		safeAreaTopPadding = Screen.height - SetPanelBounds.GetSafeArea().height - SetPanelBounds.GetSafeArea().y;
	}

	private void OnEnable()
	{
		// PrepareForAnim must run first, because StartPanelAnim tweens from the positions, scales
		// and alphas it sets.
		PrepareForAnim();
		StartPanelAnim();
	}

	private void Update()
	{
		//Rotate bannerShine image
		bannerShineRectTransform.RotateAround(bannerShineRectTransform.position, Vector3.forward, shineSpeed * Time.deltaTime);
	}

	private void PrepareForAnim()
	{
		// The snake list count decides which slots are visible and their width before any entry is
		// spawned.
		DisableEmptyLeaderboardPosition(GameManager.Instance.snakeList.Count);

		tempColor = bannerLevelText.color;
		tempColor.a = 0;
		bannerLevelText.color = tempColor;

		tempColor = completedText.color;
		tempColor.a = 0;
		completedText.color = tempColor;

		// The leaderboard returns to Y 0 and the buttons go to X 2000, the start points of later
		// tweens.
		tempAnchoredPos = leaderboardParentRectTransform.anchoredPosition;
		tempAnchoredPos.y = 0;
		leaderboardParentRectTransform.anchoredPosition = tempAnchoredPos;

		tempAnchoredPos = buttonsRectTransform.anchoredPosition;
		tempAnchoredPos.x = leaderboardAnchoredPosOffset;
		buttonsRectTransform.anchoredPosition = tempAnchoredPos;

		tempAnchoredPos = bannerShineRectTransform.anchoredPosition;
		tempAnchoredPos.y = bannerShineMaxAnchoredPosY;
		bannerShineRectTransform.anchoredPosition = tempAnchoredPos;

		tempAnchoredPos = particleImageRectTransform.anchoredPosition;
		tempAnchoredPos.y = safeAreaTopPadding;
		particleImageRectTransform.anchoredPosition = tempAnchoredPos;

		tempAnchoredPos = bannerRectTransform.anchoredPosition;
		tempAnchoredPos.y = bannerFirstAnchoredPosY;
		bannerRectTransform.anchoredPosition = tempAnchoredPos;

		tempAnchoredPos = tipBannerRectTransform.anchoredPosition;
		tempAnchoredPos.y = tipBannerMaxAnchoredPosY;
		tipBannerRectTransform.anchoredPosition = tempAnchoredPos;

		claimBadgeRectTransform.anchoredPosition = claimBadgeButtonFirstAnchoredPos;

		bannerObject.SetActive(false);
		hiddenBannerObject.SetActive(false);

		bannerLevelText.text = string.Format("LEVEL {0}", GameManager.Instance.currentLevelCount);

		bannerShineRectTransform.localScale = Vector2.zero;
		bannerLevelTextRectTransform.localScale = Vector2.zero;
		completedTextRectTransform.localScale = Vector2.zero;

		snakeRectTransform.anchoredPosition = snakeFirstAnchoredPos;

		trophyImage.transform.localScale = Vector2.zero;
		skullImage.transform.localScale = Vector2.zero;
		eliminatedTextRectTransform.localScale = Vector2.zero;

		// Restarts the fast spin that StartPanelAnim slows down.
		shineSpeed = shineMaxSpeed;

		timerObject.SetActive(false);

		isShowingClaimReward = false;
		isShowingSkipLevel = false;

		bannerShineObject.SetActive(true);
		// A placement equal to the number of listed ids means the player is last. With 8 ids:
		// placement 8 shows FAILED with rain and no shine, placement 3 gets stars, and placement 5
		// shows COMPLETED with no particles.
		if (GameManager.Instance.playerPlacement == GameManager.Instance.listedIds.Count)//Failed
		{
			completedText.text = "FAILED!";
			starParticle.SetActive(false);
			rainParticle.SetActive(true);
			particleCameraObject.SetActive(true);
			particleImageObject.SetActive(true);
			bannerShineObject.SetActive(false);
		}
		else if (GameManager.Instance.playerPlacement < 4)//Completed
		{
			completedText.text = "COMPLETED!";
			rainParticle.SetActive(false);
			starParticle.SetActive(true);
			particleCameraObject.SetActive(true);
			particleImageObject.SetActive(true);
		}
		else
		{
			completedText.text = "COMPLETED!";
			particleCameraObject.SetActive(false);
			particleImageObject.SetActive(false);
		}

		//Setup buttons.
		if (GameManager.Instance.currentLevelCount <= GameManager.Instance.gameConfig.levels.Length)
		{
			tempAnchoredPos = nextLevelButtonRectTransform.anchoredPosition;
			tempAnchoredPos.x = 0;
			if (GameManager.Instance.currentLevelCount == GameManager.Instance.gameConfig.levels.Length)
			{
				nextLevelText.text = "NEXT DUEL";
			}
			else
			{
				nextLevelText.text = "NEXT LEVEL";
			}
			versusWinsIconObject.SetActive(false);
			versusIconObject.SetActive(false);
		}
		else
		{
			//Going to Versus mode for next level.
			tempAnchoredPos = nextLevelButtonRectTransform.anchoredPosition;
			tempAnchoredPos.x = 50f;
			nextLevelText.text = "NEXT DUEL";
			versusWinsText.text = GameManager.Instance.tempWinStreak.ToString();
			versusWinsIconObject.SetActive(true);
			versusIconObject.SetActive(true);
		}
		nextLevelButtonRectTransform.anchoredPosition = tempAnchoredPos;
		// The main menu button gets the same position as the next-level button.
		mainMenuButtonRectTransform.anchoredPosition = tempAnchoredPos;

		// A skipped-level result shows next-level buttons and maybe a claim-badge offer. Otherwise
		// it shows menu buttons and maybe a skip-level offer.
		if (GameManager.Instance.player.isSkippedLevel)
		{
			nextLevelButtonsObject.SetActive(true);
			menuButtonsObject.SetActive(false);

			// Entered when badges remain and the player placed in the top three, or when the flag
			// is already set. The toggle makes a first entry set the flag true ("Get It In!") and
			// the following entry set it false ("Last Chance!").
			if ((!SaveManager.Instance.IsUnlockedAllBadges() && GameManager.Instance.playerPlacement < 4) || GameManager.Instance.canShowClaimReward)
			{
				GameManager.Instance.canShowClaimReward = !GameManager.Instance.canShowClaimReward;
				// The flag toggles even when no rewarded video is ready; in that case only the
				// button stays hidden.
				if (TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
				{
					isShowingClaimReward = true;
					claimBadgeButton.gameObject.SetActive(true);
					badgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.nextBadgeQuestIndex].badgeSprite;
				}
				else
				{
					claimBadgeButton.gameObject.SetActive(false);
				}
			}
			else
			{
				claimBadgeButton.gameObject.SetActive(false);
			}
		}
		else
		{
			nextLevelButtonsObject.SetActive(false);
			menuButtonsObject.SetActive(true);

			// No skip offer on the level at index levels.Length - 1, or when the player started
			// from revive, or without a ready video. In those cases dead events are sent at once.
			if (GameManager.Instance.currentLevelCount != GameManager.Instance.gameConfig.levels.Length - 1)
			{
				if (!GameManager.Instance.player.isStartingFromRevive && TransportLayer.AdManager.HasRewardedVideo(TransportLayer.MoPubAdManagerConfig.RewardedAdUnits[0].id))
				{
					isShowingSkipLevel = true;
					skipLevelButton.gameObject.SetActive(true);
				}
				else
				{
					skipLevelButton.gameObject.SetActive(false);
					GameManager.Instance.SendDeadEvents();
				}
			}
			else
			{
				skipLevelButton.gameObject.SetActive(false);
				GameManager.Instance.SendDeadEvents();
			}
		}

		//Setup result images and texts.
		tempColor = trophyImage.color;
		tempColor.a = 0;
		trophyImage.color = tempColor;

		tempColor = skullImage.color;
		tempColor.a = 0;
		skullImage.color = tempColor;

		tempColor = eliminatedText.color;
		tempColor.a = 0;
		eliminatedText.color = tempColor;

		//Setup revive heart image
		reviveHeartParent.localScale = Vector3.one;
		reviveHeartImage.fillAmount = 1f;
	}

	/// <summary>
	/// This method has no return value and only builds tweens; all follow-up work runs inside
	/// OnComplete callbacks.
	/// </summary>
	private void StartPanelAnim()
	{
		//Anim start
		DOTween.Sequence().Append(snakeRectTransform.DOAnchorPos(snakeLastAnchoredPos, snakeAnimTime)).InsertCallback(snakeAnimTime / 3, () =>
		{
			bannerObject.SetActive(true);
			hiddenBannerObject.SetActive(true);

		}).Insert(snakeAnimTime / 3, bannerShineRectTransform.DOScale(imageScaleUpValue, scaleUpAnimTime)).Join(bannerShineRectTransform.DOScale(1f, scaleUpAnimTime * 2f).SetDelay(1f)).Join(DOTween.To(() => shineSpeed, x => shineSpeed = x, shineMinSpeed, .3f).SetDelay(.2f));

		//Scale up bannerLevelText
		panelSequence = DOTween.Sequence().Append(bannerLevelTextRectTransform.DOScale(textScaleUpValue, scaleUpAnimTime));
		// Example with 10 levels at level 7: the tip reads "3 Level to Versus Mode!" and the
		// banner slides down with the text.
		if (GameManager.Instance.currentLevelCount >= 5 && GameManager.Instance.currentLevelCount < GameManager.Instance.gameConfig.levels.Length)
		{
			tipText.text = string.Format("{0} Level to Versus Mode!", GameManager.Instance.gameConfig.levels.Length - GameManager.Instance.currentLevelCount);
			panelSequence.Join(tipBannerRectTransform.DOAnchorPosY(tipBannerMinAnchoredPosY, scaleUpAnimTime));
		}

		//Scale up completedText after bannerLevelText ends.
		panelSequence.Join(bannerLevelText.DOFade(1f, scaleUpAnimTime / 2)).Append(bannerLevelTextRectTransform.DOScale(1f, scaleDownAnimTime)).Append(completedTextRectTransform.DOScale(textScaleUpValue, scaleUpAnimTime)).Join(completedText.DOFade(1f, scaleUpAnimTime / 2)).Append(completedTextRectTransform.DOScale(1f, scaleDownAnimTime)).SetDelay(snakeAnimTime / 2);
		panelSequence.OnComplete(() =>
		{
			levelCompletedLeaderboardItemList.Clear();
			// Ids are walked in listed order. The last-listed snake always goes into the final
			// slot, and the others go into slot i. A listed id with no matching snake is skipped,
			// but i still advances.
			for (int i = 0; i < GameManager.Instance.listedIds.Count; i++)
			{
				tempSnake = GameManager.Instance.snakeList.Find((x) =>
				{
					return x.id == GameManager.Instance.listedIds[i];
				});

				if (tempSnake != null)
				{
					if (tempSnake.id == GameManager.Instance.listedIds[GameManager.Instance.listedIds.Count - 1])
					{
						tempObject = PoolManager.Instance.Spawn(GameManager.LevelCompletedLeaderboardItemPoolName, leaderboardPositionArray[leaderboardPositionArray.Length - 1]);
					}
					else
					{
						tempObject = PoolManager.Instance.Spawn(GameManager.LevelCompletedLeaderboardItemPoolName, leaderboardPositionArray[i]);
					}
					tempLeaderboardItem = tempObject.GetComponent<LevelCompletedLeaderboardItem>();
					levelCompletedLeaderboardItemList.Add(tempLeaderboardItem);
					// The list index i is passed in as the entry's position.
					tempLeaderboardItem.SetProperties(tempSnake.snakePropertyIndex, tempSnake.score, tempSnake.snakeName, tempSnake.id, i);
				}
			}

			//After leaderboard items setup trophy and skull images animation.
			panelSequence = DOTween.Sequence()
				.Append(trophyImage.transform.DOScale(imageScaleUpValue, scaleUpAnimTime))
				.Join(trophyImage.DOFade(1f, scaleUpAnimTime / 2))
				.Append(trophyImage.transform.DOScale(1f, scaleDownAnimTime))
				.Append(DOVirtual.DelayedCall(.01f, () =>
				{
					levelCompletedLeaderboardItemList.Find(x =>
					{
						return x.snakeId == GameManager.Instance.player.id;
					}).SetActivePlayerIndicator(true);
				}))
				.Append(skullImage.transform.DOScale(imageScaleUpValue, scaleUpAnimTime).SetDelay(.2f))
				.Join(skullImage.DOFade(1f, scaleUpAnimTime / 2))
				.Append(skullImage.transform.DOScale(1f, scaleDownAnimTime)).SetDelay(1f);
			//After animations end if player is not skipped show eliminated text until its end.
			if (!GameManager.Instance.player.isSkippedLevel && GameManager.Instance.GetCurrentLevelId() < GameManager.Instance.gameConfig.levels.Length - 1)
			{
				panelSequence.Join(eliminatedTextRectTransform.DOScale(textScaleUpValue, scaleUpAnimTime)).Join(eliminatedText.DOFade(1f, scaleUpAnimTime / 2)).Join(eliminatedTextRectTransform.DOScale(1f, scaleDownAnimTime).SetDelay(scaleUpAnimTime * 3 / 2));
			}
			panelSequence.OnComplete(() =>
			{
				panelSequence = DOTween.Sequence();
				//If claimBadgeButton or skipLevelButton appears, show RatePanel before next animations.
				if ((GameManager.Instance.player.isSkippedLevel && claimBadgeButton.gameObject.activeSelf) || (!GameManager.Instance.player.isSkippedLevel && skipLevelButton.gameObject.activeSelf))
				{
					// The preference key is set as soon as the popup is scheduled, so it appears
					// at most once while that key stays stored. The buttons are disabled for 1.5
					// s, then the Rate panel opens.
					if (GameManager.Instance.player.isSkippedLevel && GameManager.Instance.currentLevelCount >= 5 && !GameManager.Instance.isRated && PlayerPrefs.GetInt("RatePopUpShowed", 0) == 0)// if player has not rated yet
					{
						isShowingRatePopup = true;
						claimBadgeButton.interactable = false;
						nextLevelButton.interactable = false;
						DOVirtual.DelayedCall(1.5f, () =>
						{
							claimBadgeButton.interactable = true;
							nextLevelButton.interactable = true;
							UIManager.Instance.ShowPanel(Panel.Type.Rate);
						});
						PlayerPrefs.SetInt("RatePopUpShowed", 1);
					}
					// The leaderboard goes to Y 735, the shine to -680 and the particles to -200
					// plus padding over 1 s. Then the banner drops to -240 plus padding over 0.2
					// s.
					panelSequence.Append(leaderboardParentRectTransform.DOAnchorPosY(leaderboardParentLastAnchoredPosY, 1f))
					.Join(bannerShineRectTransform.DOAnchorPosY(bannerShineMinAnchoredPosY, 1f))
					.Join(particleImageRectTransform.DOAnchorPosY(particleImageMinAnchoredPosY + safeAreaTopPadding, 1f))
					.Append(bannerRectTransform.DOAnchorPosY(bannerFirstAnchoredPosY + safeAreaTopPadding, .2f).SetEase(Ease.Linear));
				}

				// The buttons slide from X 2000 to 0 over 1 s. Only after that does the claim
				// countdown or the heart countdown start.
				panelSequence.Join(buttonsRectTransform.DOAnchorPosX(0f, 1f)).OnComplete(() =>
				{
					if (GameManager.Instance.player.isSkippedLevel)
					{
						if (isShowingClaimReward && !isShowingRatePopup)
						{
							StartCoroutine(StartTimerForClaimBadge());
						}
					}
					else if (isShowingSkipLevel) StartSkipLevelButtonAnim();
				});
			});
			// This runs right after stage two is built, not after it finishes, so the last-place
			// snake is ended while the trophy animates.
			tempSnake = GameManager.Instance.snakeList.Find((x) =>
			{
				return x.id == GameManager.Instance.listedIds[GameManager.Instance.listedIds.Count - 1];
			});
			// Only a last-place snake with no pController is handled. Example: player 120, last 80
			// gives a stored difference of 40.
			if (tempSnake != null && tempSnake.pController == null)
			{
				GameManager.Instance.lastScoreDifference = GameManager.Instance.player.score - tempSnake.score; //Record score difference for next level botcount.
                // On the second-to-last level, a player who did not start from revive always makes
                // the AI revive, even past maxRevivedAICount. On earlier levels the AI revives
                // only under that cap and if it did not start from revive itself.
                if (GameManager.Instance.currentLevelCount < GameManager.Instance.gameConfig.levels.Length - 1)
                {
                    bool reviveCondition = false;
                    if (GameManager.Instance.currentLevelCount == GameManager.Instance.gameConfig.levels.Length - 2 && GameManager.Instance.player.isStartingFromRevive == false)
                    {
                        reviveCondition = true;
                    }
                    else if (GameManager.Instance.revivedAICount < GameManager.Instance.gameConfig.maxRevivedAICount && tempSnake.isStartingFromRevive == false)
                    {
                        reviveCondition = true;
                    }
                    if (reviveCondition)
                    {
                        GameManager.Instance.revivedAICount++;
                        tempSnake.OnGameEnded(false, Snake.DieReason.REVIVE);
                    }
                    else
                    {
                        tempSnake.OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
                    }
                }
				else
				{
				tempSnake.OnGameEnded(false, Snake.DieReason.GAME_FINISHED); // Still dont use revive mech.
				}
			}
		});
	}

	/// <summary>
	/// canShowClaimReward is false here only on the second offer in a row, so that case shows the
	/// "Last Chance!" warning.
	/// </summary>
	private System.Collections.IEnumerator StartTimerForClaimBadge()
	{
		if (!GameManager.Instance.canShowClaimReward)
		{
			timerStaticText.text = "          Last Chance!";
			timerWarningObject.SetActive(true);
		}
		else
		{
			timerStaticText.text = "Get It In!";
			timerWarningObject.SetActive(false);
		}

		// The timer runs 7.5 s but shows only the last 5 s, to one decimal. For example, 4.96
		// displays as "5.0s".
		float timer = 7.5f;
		while(timer > 0)
		{
			if (timer <= 5f)
			{
				timerObject.SetActive(true);
				timerText.text = string.Format("{0:0.0}s", timer);
			}
			timer -= Time.deltaTime;
			yield return null;
		}
		timerObject.SetActive(false);
		// When the time runs out, the claim button leaves to X -2500 and the banner, leaderboard,
		// shine and particles return to their pre-offer positions. This sequence is not stored in
		// panelSequence.
		DOTween.Sequence().Append(claimBadgeRectTransform.DOAnchorPosX(-2500f, 1f))
					.Join(bannerRectTransform.DOAnchorPosY(bannerFirstAnchoredPosY, .2f).SetEase(Ease.Linear))
					.Append(leaderboardParentRectTransform.DOAnchorPosY(0, 1f))
					.Join(bannerShineRectTransform.DOAnchorPosY(bannerShineMaxAnchoredPosY, 1f))
					.Join(particleImageRectTransform.DOAnchorPosY(safeAreaTopPadding, 1f));
	}

	private void StartSkipLevelButtonAnim()
	{
		// Heartbeat: after 0.5 s it makes 4 yoyo loops of 0.125 s (two pulses to 1.2 and back),
		// and the whole sequence repeats until it is killed.
		skipLevelHeartbeatSequence = DOTween.Sequence();
		skipLevelHeartbeatSequence.Append(reviveHeartParent.DOScale(new Vector3(1.2f, 1.2f, 0f), 0.125f).SetLoops(4, LoopType.Yoyo).SetDelay(0.5f)).SetLoops(-1);

		// The fill drains linearly from 1 to 0 over 7.5 s. Completing means the skip offer
		// expired: it sends dead events and analytics, stops the tweens, returns the entries to
		// the pool and closes.
		skipLevelCountdownTween = reviveHeartImage.DOFillAmount(0f, 7.5f).SetEase(Ease.Linear).OnComplete(() => 
        {
        GameManager.Instance.SendDeadEvents();

        AnalyticUtility.SendEvent("UI_Button_LevelCompleted_SkipLevelExpired", new AnalyticPlatform[1]);

		AnalyticUtility.LogUI_ButtonEvent("LevelCompleted", "SkipLevelExpired");

        KillPanelSequence();
        skipLevelHeartbeatSequence.Kill();
        DeleteAllLevelCompletedLeaderboardItems();
        GameManager.Instance.CloseRevive(true);
        });
	}

	public void SetActiveAllLeaderboardPositionItems(bool isActive)
	{
		for (int i = 0; i < leaderboardPositionArray.Length; i++)
		{
			leaderboardPositionArray[i].gameObject.SetActive(isActive);
		}
	}

	/// <summary>
	/// Hides every slot, then shows slots 0 through aliveSnakeCount - 2 plus the last slot.
	/// Example, count 4: slots 0, 1, 2 and the last. The count must not exceed the slot count, and
	/// with a count of 0 or 1 only the last slot shows.
	/// </summary>
	public void DisableEmptyLeaderboardPosition(int aliveSnakeCount)
	{
		SetActiveAllLeaderboardPositionItems(false);
		float sizeDeltaX = inGameLeaderboardItemMinSizeX;
		tempAnchoredPos = skullIconRectTransform.anchoredPosition;
		tempAnchoredPos.y = skullIconMaxAnchoredPosY;
		// With 2 or fewer snakes, slots are narrow (126) and the skull is lowered to -74. With 3
		// to 5 they are wide (190) with the skull at 26. Above 5 they are narrow again with the
		// skull at 26.
		if (aliveSnakeCount <= 2)
		{
			tempAnchoredPos.y = skullIconMinAnchoredPosY;
		}
		else if (aliveSnakeCount <= 5)
		{
			sizeDeltaX = inGameLeaderboardItemMaxSizeX;
		}
		skullIconRectTransform.anchoredPosition = tempAnchoredPos;
		// Every visible slot shares one width, and the height is copied from slot 0.
		tempSizeDelta = leaderboardPositionRectTransformArray[0].sizeDelta;
		tempSizeDelta.x = sizeDeltaX;
		for (int i = 0; i < aliveSnakeCount - 1; i++)
		{
			leaderboardPositionRectTransformArray[i].sizeDelta = tempSizeDelta;
			leaderboardPositionArray[i].gameObject.SetActive(true);
		}
		leaderboardPositionRectTransformArray[leaderboardPositionArray.Length - 1].sizeDelta = tempSizeDelta;
		leaderboardPositionArray[leaderboardPositionArray.Length - 1].gameObject.SetActive(true);
	}

	public void DeleteAllLevelCompletedLeaderboardItems()
	{
		// The list is not cleared here; it is emptied at the next leaderboard build.
		for (int i = 0; i < levelCompletedLeaderboardItemList.Count; i++)
		{
			PoolManager.Instance.Despawn(GameManager.LevelCompletedLeaderboardItemPoolName, levelCompletedLeaderboardItemList[i].gameObject);
		}
	}

	private void KillSkipLevelCountdownTweens()
	{
		// Killed or completed tweens report inactive, so a second call is harmless.
		if (skipLevelCountdownTween != null && skipLevelCountdownTween.IsActive())
		{
			skipLevelCountdownTween.Kill();
		}
		if (skipLevelHeartbeatSequence != null && skipLevelHeartbeatSequence.IsActive())
		{
			skipLevelHeartbeatSequence.Kill();
		}
	}

	private void KillPanelSequence()
	{
		if (panelSequence != null && panelSequence.IsActive())
		{
			panelSequence.Kill();
		}
	}
}
