using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An arrow at the screen's edge pointing at an AI snake whose head is off screen, in the snake's
/// colour (the SnakeArrowIndicator pool's script, under GamePanel.snakeArrowIndicators, anchored at
/// the canvas centre; the sprite points up). Hidden while the snake is dead or on screen.
/// </summary>
public class SnakeArrowIndicator : MonoBehaviour
{
    [HideInInspector]
    public Snake mySnake;

    /// <summary>
    /// Canvas units kept between the arrow and the screen's edge.
    /// </summary>
    private float edgeMargin = 60f;
    private RectTransform thisRectTransform;
    private Image arrowImage;

    // Set here rather than in Awake: it is spawned under the Game panel before that panel is shown.
    public void SetSnake(Snake snake)
    {
        thisRectTransform = GetComponent<RectTransform>();
        arrowImage = GetComponent<Image>();
        mySnake = snake;
        arrowImage.color = GameManager.Instance.snakeProperties[mySnake.snakePropertyIndex].leaderboardFrontColor;
    }

    private void Update()
    {
        arrowImage.enabled = mySnake != null && !mySnake.isDead && !mySnake.headCube1Renderer.isVisible;

        if (!arrowImage.enabled)
        {
            return;
        }

        // The snake's place on the screen, in canvas units from the centre; behind the camera it
        // comes out mirrored.
        Vector3 screenPoint = GameManager.Instance.gameCamera.WorldToScreenPoint(mySnake.thisTransform.position);
        Vector2 canvasSize = GameManager.Instance.canvasRectTransform.sizeDelta;
        Vector2 direction = new Vector2(screenPoint.x / Screen.width - 0.5f, screenPoint.y / Screen.height - 0.5f) * canvasSize;

        if (screenPoint.z < 0)
        {
            direction = -direction;
        }

        float scale = Mathf.Min((canvasSize.x / 2 - edgeMargin) / Mathf.Abs(direction.x), (canvasSize.y / 2 - edgeMargin) / Mathf.Abs(direction.y));
        thisRectTransform.anchoredPosition = direction * scale;
        thisRectTransform.localEulerAngles = new Vector3(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90);
    }
}
