/*
 * Runs the guided tutorial level: CustomStart arms it, and Update then walks targetArray in order,
 * moving a bouncing indicator and the ghost to each uneaten target as the previous one is eaten.
 * The player is paused whenever its head enters this object's trigger. FinishTutorial, reached
 * after the last target or by skipping, stops play, records the outcome and starts the real game
 * after one second. The saved isTutorialFinished flag gates Update, the trigger and
 * FinishTutorial, so none of them acts once it is set.
 */
using DalraVo.TransportLayer;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TutorialLines : MonoBehaviour
{
    private const string FINISHED_TUTORIAL_KEY = "FinishedTutorial";

    private List<GameObject> lineObjects;
    public Transform spawnPoint;
    public Transform targetIndicator;
    public MeshCollider meshCollider;
    public GameObject skipButton;

    public Target[] targetArray;
    public GameObject ghost;
    public Animator ghostAnimator;

    [HideInInspector]
    public bool isFirstDown = true;
    [HideInInspector]
    public Collider pauseCollider;
    [HideInInspector]
    public Target currentTarget;

    /// <summary>
    /// Kept so the looping bounce can be killed before a new one starts; otherwise a second endless
    /// tween would stack on the same Y axis.
    /// </summary>
    private Tweener targetIndicatorTween;
    private Tween skipButtonTween;

    private int currentTargetIndex;
    [HideInInspector]
    public int loopStartFinishCounter;
    [HideInInspector]
    public bool isStarted;
    [HideInInspector]
    public Vector2 stoppedDragPosition;
    private bool firstTargetEaten;

    private Snake ghostSnake;

    /// <summary>
    /// Seconds accumulated by Update while started; saved only when the tutorial ends without
    /// skipping.
    /// </summary>
    private float tutorialTime;

    #region Mono

    /// <summary>
    /// Update does nothing until CustomStart sets isStarted again, so enabling the object alone
    /// does not resume the tutorial.
    /// </summary>
    private void OnEnable()
    {
        isStarted = false;

        targetIndicator.gameObject.SetActive(false);
    }

    public void CustomStart()
    {
        pauseCollider = GetComponent<Collider>();
        pauseCollider.enabled = true;

        currentTargetIndex = 0;

        ghostSnake = ghostAnimator.GetComponent<Snake>();

        currentTarget = targetArray[currentTargetIndex];
        ghostSnake.SetGhostTarget(currentTarget);

        lineObjects = new List<GameObject>();

        // Collects every child except the last one.
        for (int i = 0; i < transform.childCount - 1; i++)
        {
            lineObjects.Add(transform.GetChild(i).gameObject);
        }

        if (targetIndicatorTween != null)
        {
            targetIndicatorTween.Kill();
        }

        if (GameManager.Instance.gameState == GameManager.GameState.TUTORIAL)
        {
            // Places the indicator one unit above the target's height while keeping its own x and
            // z; the relative tween then bounces it up one more unit over 0.5 s and back, looping
            // forever.
            targetIndicator.localPosition = new Vector3(targetIndicator.localPosition.x, currentTarget.meshRenderer.bounds.size.y + 1, targetIndicator.localPosition.z);
            targetIndicatorTween = targetIndicator.DOLocalMoveY(1, 0.5f).SetRelative().SetLoops(-1, LoopType.Yoyo);

            GameManager.Instance.playerController.GoForward();
            GameManager.Instance.playerController.DisableInput();

            skipButton.SetActive(false);
            // The skip button stays hidden for the first 20 seconds of the tutorial.
            skipButtonTween = DOVirtual.DelayedCall(20, () =>
            {
                skipButton.SetActive(true);
            });
        }

        isStarted = true;
    }
    private void Update()
    {
        if (SaveManager.Instance.state.isTutorialFinished == true)
        {
            return;
        }

        if (isStarted == false)
        {
            return;
        }

        tutorialTime += Time.deltaTime;

        if (currentTarget.isEaten == true)
        {
            // Advances only when not yet at the last target: with three targets, eating index 0
            // moves to 1, while eating index 2 falls through to the finish branch.
            if (currentTargetIndex < targetArray.Length - 1)
            {
                if (firstTargetEaten == false)
                {
                    firstTargetEaten = true;
                }

                currentTargetIndex++;

                currentTarget = targetArray[currentTargetIndex];

                // A target already eaten out of order gets no indicator or camera move; the next
                // frame sees it eaten and advances again.
                if (currentTarget.isEaten == false)
                {
                    targetIndicatorTween.Kill();
                    targetIndicator.localPosition = new Vector3(currentTarget.transform.localPosition.x, currentTarget.meshRenderer.bounds.size.y + 1, currentTarget.transform.localPosition.z);
                    targetIndicatorTween = targetIndicator.DOLocalMoveY(1, 0.5f).SetRelative().SetLoops(-1, LoopType.Yoyo);

                    GameManager.Instance.cameraController.FocusToPosition(currentTarget.transform.position, 1.3f, null);

                    if (Input.GetMouseButton(0))
                    {
                        stoppedDragPosition = Input.mousePosition;
                    }

                    isFirstDown = true;
                }

                // The ghost is retargeted even when the new target is already eaten.
                ghostAnimator.SetTrigger("NextObject");
                ghostSnake.SetGhostTarget(currentTarget);
            }
            else
            {
                if (!SaveManager.Instance.state.isTutorialFinished)
                {
                    ghost.SetActive(false);
                    UIManager.Instance.tutorialPanel.ShowTutorialFinishText();
                    FinishTutorial(false);
                }
            }
        }
    }

    /// <summary>
    /// Waits one second before StartGame; FinishTutorial starts this coroutine.
    /// </summary>
    private IEnumerator StartGameCoroutine()
    {
        yield return new WaitForSeconds(1);

        StartGame();
    }

    private void StartGame()
    {
        UIManager.Instance.tutorialPanel.HideTutorialFinishText();
        GameManager.Instance.player.OnGameEnded(false, Snake.DieReason.GAME_FINISHED);
        GameManager.Instance.PrepareNextLevel(true);
    }

    #endregion

    #region PublicMethods

    public void FinishTutorial(bool skipped)
    {
        // Once the saved isTutorialFinished flag is true, the whole call is skipped.
        if (!SaveManager.Instance.state.isTutorialFinished)
        {
            if (skipButtonTween != null)
            {
                skipButtonTween.Kill();
            }

            skipButton.SetActive(false);
            SaveManager.Instance.FinishTutorial();
            targetIndicator.gameObject.SetActive(false);
            GameManager.Instance.playerController.DisableInput();
            GameManager.Instance.playerController.Stop();
            GameManager.Instance.PauseGame();
            loopStartFinishCounter = 0;
            UIManager.Instance.tutorialPanel.TutorialTextCloseAnim();
            AppTrackingAnalyticUtility.TutorialCompletedEvent();

            if (skipped)
            {
                SaveManager.Instance.SkipTutorial();
                // default(AnalyticPlatform) binds to the params overload as a single platform, the
                // enum's default value.
                AnalyticUtility.SendEvent("GD_Player_Tutorial_Skipped", default(AnalyticPlatform));
                AnalyticUtility.LogGD_PlayerEvent("Tutorial", "Skipped");
            }
            else
            {
                // Only a completed run stores its elapsed time; a skipped run leaves it unsaved.
                SaveManager.Instance.SetTutorialTime(tutorialTime);
                AnalyticUtility.SendEvent("GD_Player_Tutorial_Completed", default(AnalyticPlatform));
                AnalyticUtility.LogGD_PlayerEvent("Tutorial", "Completed");
            }

            StartCoroutine(StartGameCoroutine());
        }
    }

    #endregion

    #region PrivateMethods

    private void OnTriggerEnter(Collider other)
    {
        if (SaveManager.Instance.state.isTutorialFinished == true)
        {
            return;
        }

        if (other.CompareTag("HeadTrigger"))
        {
            GameManager.Instance.cameraController.FocusToPosition(currentTarget.transform.position, 1f, null);

            // Disabling the collider keeps the pause from firing again until CustomStart
            // re-enables it.
            pauseCollider.enabled = false;
            loopStartFinishCounter = 0;

            GameManager.Instance.playerController.Stop();
            GameManager.Instance.PauseGame();
            ghost.SetActive(true);
            isFirstDown = true;
        }
    }

    #endregion

    #region PublicMethodsForGhost
    /// <summary>
    /// Calls OnDrawMesh on each target not yet eaten and leaves eaten ones untouched.
    /// </summary>
    public void SaveTargetTransforms()
    {
        for (int i = 0; i < targetArray.Length; i++)
        {
            if (targetArray[i].isEaten == false)
            {
                targetArray[i].OnDrawMesh();
            }
        }
    }
    #endregion
}
