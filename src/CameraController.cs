using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The game camera: looks down at the player's snake from above, pitched so that screen up is
/// world +z, at a distance set by the zoom (the level's menu zoom in the menu view, minZoom plus
/// cameraOffsetFactorIncrease per level above startLevel up to maxZoom in play, levelUpZoom at a
/// level's start). It follows the snake and eases to new zooms with gameConfig.cameraLerpFactor.
/// What it sees is what Renderer.isVisible reports.
/// </summary>
public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Degrees the camera looks down from the horizon.
    /// </summary>
    private float pitch = 60f;
    /// <summary>
    /// Seconds TweenHorizontalMovement takes to bring the view over the player.
    /// </summary>
    private float horizontalMovementTime = 1f;

    private Transform thisTransform;
    private Vector3 lookPoint;
    private float zoom, targetZoom;
    private bool isMoving, isFocused;
    private Tween moveTween;

    private void Awake()
    {
        thisTransform = transform;
        thisTransform.rotation = Quaternion.Euler(pitch, 0, 0);
    }

    private void LateUpdate()
    {
        float lerp = GameManager.Instance.gameConfig.cameraLerpFactor * Time.deltaTime;

        // A focused position is held while the game is paused (the tutorial's ghost shows there);
        // otherwise the view eases back over the player.
        if (isFocused && GameManager.Instance.gameState != GameManager.GameState.PAUSED)
        {
            isFocused = false;
        }

        if (!isMoving && !isFocused)
        {
            lookPoint = Vector3.Lerp(lookPoint, GameManager.Instance.player.transform.position, lerp);
        }

        zoom = Mathf.Lerp(zoom, targetZoom, lerp);
        Place();
    }

    private void Place()
    {
        thisTransform.position = lookPoint - thisTransform.forward * zoom;
    }

    public void ChangeZoom(int snakeLevel)
    {
        GameManager.Level level = GameManager.Instance.GetCurrentLevel();
        targetZoom = Mathf.Min(level.minZoom + (snakeLevel - level.startLevel) * level.cameraOffsetFactorIncrease, level.maxZoom);
    }

    /// <summary>
    /// The menu view: over the player, who stands at one of the level's menu positions, at the
    /// level's menu zoom, at once.
    /// </summary>
    public void ResetZoom(int levelIndex)
    {
        KillMove();
        isFocused = false;
        lookPoint = GameManager.Instance.player.transform.position;
        SetOffsetFactor(GameManager.Instance.gameConfig.levels[levelIndex].cameraMenuZoom);
    }

    public void SetOffsetFactor(float offsetFactor)
    {
        zoom = offsetFactor;
        targetZoom = offsetFactor;
        Place();
    }

    /// <summary>
    /// Slides the view over the player (e.g. to a new level's spawn point), then calls back.
    /// </summary>
    public void TweenHorizontalMovement(Action onComplete)
    {
        isFocused = false;
        MoveTo(GameManager.Instance.player.transform.position, horizontalMovementTime, onComplete);
    }

    public void FocusToPosition(Vector3 position, float duration, Action onComplete)
    {
        isFocused = true;
        MoveTo(position, duration, onComplete);
    }

    private void MoveTo(Vector3 position, float duration, Action onComplete)
    {
        KillMove();
        Vector3 startPoint = lookPoint;
        isMoving = true;
        moveTween = DOTween.To(x => lookPoint = Vector3.Lerp(startPoint, position, x), 0f, 1f, duration).OnComplete(() =>
        {
            isMoving = false;

            if (onComplete != null)
            {
                onComplete();
            }
        });
    }

    private void KillMove()
    {
        if (moveTween != null)
        {
            moveTween.Kill();
        }

        isMoving = false;
    }
}
