/*
 * Drives the main menu panel. Awake wires the buttons, the name field and the vibration toggle to
 * game, save and analytics calls, and loads the saved skin color and player name. Each time the
 * panel is enabled, it resets a two-model color carousel and refreshes the best score, win streak,
 * level and equipped badge from the saved state, hiding any that has no value yet. The left and
 * right buttons cycle the skin color by tweening the two snake models past each other. Disabling
 * the panel hides the carousel objects.
 */
using DalraVo.TransportLayer;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainPanel : Panel
{
    public Button playButton;
    public Button chooseColorLeftButton;
    public Button chooseColorRightButton;
    public Button settingsButton;
    public Button noadsButton;
    public Button rateButton;
    public InputField nameInputField;
    public GameObject chooseColorObjects;
    public ChooseColor chooseColorSnake1;
    public ChooseColor chooseColorSnake2;
    public GameObject settingsPopup;
    public GameObject badge;
    public Button rankingsButton;
    public Button restoreIAPButton;
    public Button settingsPopupExitButton;
    public Toggle vibrationToggle;

    public TextMeshProUGUI bestScoreText;
    public TextMeshProUGUI badgeNameText;
    public TextMeshProUGUI bestWinStreakText;
    public TextMeshProUGUI bestLevelText;
    public Image badgeImage;

    /// <summary>
    /// Index into GameManager.Instance.snakeProperties for the shown skin color, kept within 0 to
    /// Length - 1 by the wrap-around in ChangeChooseColorSnakeModel.
    /// </summary>
    private int chooseColorMaterialIndex;
    /// <summary>
    /// Which carousel model sits at the center: 1 for chooseColorSnake1, 2 for chooseColorSnake2.
    /// The other one waits off to the side to slide in on the next swap.
    /// </summary>
    private int chooseColorSnakeIndex;
    /// <summary>
    /// True while a swap tween runs. Left and right presses are ignored until the tween's
    /// OnComplete clears it, so two sequences never move the models at once.
    /// </summary>
    private bool isChangingSnakeModel;
    /// <summary>
    /// Off-center slots for the hidden model, at +10 and -10 on the local x axis. A model is placed
    /// here before it slides to the center, or slides here when it leaves.
    /// </summary>
    private Vector3 nextPosition = new Vector3(10f, 0f, 0f);
    private Vector3 previousPosition = new Vector3(-10f, 0f, 0f);

    private void Awake()
    {
        playButton.onClick.AddListener(delegate ()
        {
            GameManager.Instance.StartGame(0, GameManager.StartGameType.CLASSIC);
            AnalyticUtility.SendEvent("UI_Button_MainMenu_Play", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Play");
            // The vibration setting is logged together with the play event, so analytics records
            // the value in use when a game starts.
            AnalyticUtility.SendEvent($"GD_Player_Vibration_{(vibrationToggle.isOn ? "On" : "Off")}", default(AnalyticPlatform));
            AnalyticUtility.LogGD_PlayerEvent("Vibration", (vibrationToggle.isOn ? "On" : "Off"));
        });
        chooseColorLeftButton.onClick.AddListener(delegate ()
        {
            ChangeChooseColorSnakeModel(false);
        });
        chooseColorRightButton.onClick.AddListener(delegate ()
        {
            ChangeChooseColorSnakeModel(true);
        });
        settingsButton.onClick.AddListener(delegate ()
        {
            settingsPopup.SetActive(true);
            AnalyticUtility.SendEvent("UI_Button_MainMenu_Settings", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Settings");
        });
        noadsButton.onClick.AddListener(delegate ()
        {
            AnalyticUtility.SendEvent("UI_Button_MainMenu_NoAds", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "NoAds");
        });
        rateButton.onClick.AddListener(delegate ()
        {
            GameManager.Instance.RateGame(false);
            AnalyticUtility.SendEvent("UI_Button_MainMenu_Rate", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("MainMenu", "Rate");
        });
        settingsPopupExitButton.onClick.AddListener(delegate ()
        {
            settingsPopup.SetActive(false);
            AnalyticUtility.SendEvent("UI_Button_Settings_Exit", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("Settings", "Exit");
        });
        // The name is saved only when editing ends, not on each keystroke. The field's current
        // text is used, not the callback argument.
        nameInputField.onEndEdit.AddListener(delegate(string change)
        {
            GameManager.Instance.SavePlayerName(nameInputField.text);
        });
        vibrationToggle.onValueChanged.AddListener(delegate (bool isActive)
        {
            // OnEnable assigns isOn from the save. Unity raises this callback only if that
            // assignment changes the value, and then it writes the same value back.
            SaveManager.Instance.SetActiveVibration(vibrationToggle.isOn);
        });
        rankingsButton.onClick.AddListener(delegate ()
        {

        });
        restoreIAPButton.onClick.AddListener(delegate ()
        {
            AnalyticUtility.SendEvent("UI_Button_Settings_RestoreIAP", default(AnalyticPlatform));
            AnalyticUtility.LogUI_ButtonEvent("Settings", "RestoreIAP");
        });

        // Loaded once in Awake, which runs before the first OnEnable, so the carousel opens on the
        // saved color. Later picks persist in the field across enable cycles.
        chooseColorMaterialIndex = SaveManager.Instance.state.defaultSkinColorId;
        nameInputField.text = PlayerPrefs.GetString("PlayerName");
    }

    void OnEnable()
    {
        // Restore a known carousel layout on every enable: model 1 centered with the current
        // color, model 2 parked on the right, and the index marking model 1 as centered.
        chooseColorObjects.SetActive(true);
        chooseColorSnake1.transform.localPosition = Vector3.zero;
        chooseColorSnake2.transform.localPosition = nextPosition;
        chooseColorSnake1.SetMaterials(chooseColorMaterialIndex);
        chooseColorSnakeIndex = 1;

        vibrationToggle.isOn = SaveManager.Instance.state.isActiveVibration;

        if(SaveManager.Instance.state.bestScore > 0)
        {
            bestScoreText.gameObject.SetActive(true);
            int bestScore = SaveManager.Instance.state.bestScore;
            string strScore = bestScore.ToString();
            // Insert a dot every three digits from the right. For 1234567 the loop starts at (7 -
            // 1) / 3 = 2 and inserts at 7 - 6 = 1, giving 1.234567. It then inserts at 8 - 3 = 5,
            // giving 1.234.567. Scores under 1000 skip the loop.
            for (int i = (strScore.Length - 1) / 3; i >= 1; i--)
            {
                strScore = strScore.Insert(strScore.Length - i * 3, ".");
            }
            bestScoreText.text = string.Format("Best: {0}", strScore);
        }
        else
        {
            bestScoreText.gameObject.SetActive(false);
        }

        if(SaveManager.Instance.state.bestWinStreak <= 0)
        {
            bestWinStreakText.gameObject.SetActive(false);
        }
        else
        {
            bestWinStreakText.text = string.Format("Win Streak: {0}", SaveManager.Instance.state.bestWinStreak);
            bestWinStreakText.gameObject.SetActive(true);
        }

        if (SaveManager.Instance.state.bestLevel > 0)
        {
            bestLevelText.text = string.Format("Level: {0}", SaveManager.Instance.state.bestLevel);
            bestLevelText.gameObject.SetActive(true);
        }
        else
        {
            bestLevelText.gameObject.SetActive(false);
        }

        // A negative index means no badge is equipped. Any other value indexes badgeQuestList
        // directly for both the sprite and the name.
        if (SaveManager.Instance.state.equippedBadgeIndex >= 0)
        {
            badgeImage.sprite = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.equippedBadgeIndex].badgeSprite;
            badgeNameText.text = GameManager.Instance.gameConfig.badgeQuestList[SaveManager.Instance.state.equippedBadgeIndex].badgeName;
            badge.SetActive(true);
        }
        else
        {
            badge.SetActive(false);
        }
    }

    private void OnDisable()
    {
        // Unity compares destroyed objects equal to null, so this skips the call when the object
        // is unassigned or already destroyed.
        if(chooseColorObjects != null)
        {
            chooseColorObjects.SetActive(false);
        }
    }

    /// <summary>
    /// Steps the color one place forward (next) or back. The hidden model goes to the side the new
    /// color comes from, takes the new material, and slides to the center over 0.3 seconds while
    /// the centered model slides out the opposite side. chooseColorSnakeIndex then flips to the
    /// model now centered.
    /// </summary>
    private void ChangeChooseColorSnakeModel(bool next) 
    {
        if (!isChangingSnakeModel)
        {
            isChangingSnakeModel = true;
            if (next)
            {
                // Wrap past the last entry to 0: with 5 entries, index 4 becomes 0.
                if (chooseColorMaterialIndex >= GameManager.Instance.snakeProperties.Length - 1)
                {
                    chooseColorMaterialIndex = 0;
                }
                else
                {
                    chooseColorMaterialIndex += 1;
                }
                if (chooseColorSnakeIndex == 1)
                {
                    chooseColorSnake2.transform.localPosition = nextPosition;
                    chooseColorSnake2.SetMaterials(chooseColorMaterialIndex);
                    DOTween.Sequence()
                        .Append(chooseColorSnake1.transform.DOLocalMove(previousPosition, 0.3f))
                        .Join(chooseColorSnake2.transform.DOLocalMove(Vector3.zero, 0.3f))
                        .OnComplete(delegate ()
                        {
                            isChangingSnakeModel = false;
                        });
                    chooseColorSnakeIndex = 2;
                }
                else
                {
                    chooseColorSnake1.transform.localPosition = nextPosition;
                    chooseColorSnake1.SetMaterials(chooseColorMaterialIndex);
                    DOTween.Sequence()
                        .Append(chooseColorSnake2.transform.DOLocalMove(previousPosition, 0.3f))
                        .Join(chooseColorSnake1.transform.DOLocalMove(Vector3.zero, 0.3f))
                        .OnComplete(delegate ()
                        {
                            isChangingSnakeModel = false;
                        });
                    chooseColorSnakeIndex = 1;
                }
            }
            else
            {
                // Wrap below 0 to the last entry: with 5 entries, index 0 becomes 4.
                if (chooseColorMaterialIndex <= 0)
                {
                    chooseColorMaterialIndex = GameManager.Instance.snakeProperties.Length - 1;
                }
                else
                {
                    chooseColorMaterialIndex -= 1;
                }
                if (chooseColorSnakeIndex == 1)
                {
                    chooseColorSnake2.transform.localPosition = previousPosition;
                    chooseColorSnake2.SetMaterials(chooseColorMaterialIndex);
                    DOTween.Sequence()
                        .Append(chooseColorSnake1.transform.DOLocalMove(nextPosition, 0.3f))
                        .Join(chooseColorSnake2.transform.DOLocalMove(Vector3.zero, 0.3f))
                        .OnComplete(delegate ()
                        {
                            isChangingSnakeModel = false;
                        });
                    chooseColorSnakeIndex = 2;
                }
                else
                {
                    chooseColorSnake1.transform.localPosition = previousPosition;
                    chooseColorSnake1.SetMaterials(chooseColorMaterialIndex);
                    DOTween.Sequence()
                        .Append(chooseColorSnake2.transform.DOLocalMove(nextPosition, 0.3f))
                        .Join(chooseColorSnake1.transform.DOLocalMove(Vector3.zero, 0.3f))
                        .OnComplete(delegate ()
                        {
                            isChangingSnakeModel = false;
                        });
                    chooseColorSnakeIndex = 1;
                }
            }

            // Saved as soon as the swap starts, not when the tween finishes.
            SaveManager.Instance.SetDefaultSkinColor(chooseColorMaterialIndex);
        }
    }
}
