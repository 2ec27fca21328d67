using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Tutorial screen: the instruction text and controls hint, shown once the ghost has drawn its
/// first loop, the finish text after the last target, and the skip button of TutorialLines.
/// </summary>
public class TutorialPanel : Panel
{
    public TextMeshProUGUI tutorialText;
    public TextMeshProUGUI tutorialFinishText;
    public GameObject controlsInfo;

    private float textAnimTime = 0.2f;

    private void Awake()
    {
        GameManager.Instance.tutorialLines.skipButton.GetComponent<Button>().onClick.AddListener(delegate ()
        {
            GameManager.Instance.tutorialLines.FinishTutorial(true);
        });
    }

    private void OnEnable()
    {
        // Texts and hint stay hidden until the tutorial asks for them.
        tutorialText.gameObject.SetActive(false);
        tutorialFinishText.gameObject.SetActive(false);
        controlsInfo.SetActive(false);
    }

    public void TutorialTextOpenAnim()
    {
        tutorialText.transform.localScale = Vector3.zero;
        tutorialText.gameObject.SetActive(true);
        tutorialText.transform.DOScale(1, textAnimTime);
    }

    public void TutorialTextCloseAnim()
    {
        controlsInfo.SetActive(false);
        tutorialText.transform.DOScale(0, textAnimTime).OnComplete(() =>
        {
            tutorialText.gameObject.SetActive(false);
        });
    }

    public void ShowTutorialFinishText()
    {
        tutorialFinishText.transform.localScale = Vector3.zero;
        tutorialFinishText.gameObject.SetActive(true);
        tutorialFinishText.transform.DOScale(1, textAnimTime);
    }

    public void HideTutorialFinishText()
    {
        tutorialFinishText.gameObject.SetActive(false);
    }

    public void OpenControlsInfo()
    {
        controlsInfo.SetActive(true);
    }
}
