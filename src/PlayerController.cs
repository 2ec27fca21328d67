using UnityEngine;

/// <summary>
/// Steers the player's snake by InputHandler (keys, touches, joystick). While input is enabled
/// and the snake is alive in GAME or TUTORIAL, the head turns toward the input and the snake
/// always moves ahead at its speed; GoForward drives straight ahead with input off until Stop.
/// </summary>
public class PlayerController : MonoBehaviour
{
    public DynamicJoystick joystick;
    /// <summary>
    /// Degrees per second the head turns toward the input.
    /// </summary>
    public float turnSpeed = 360f;

    private Snake snake;
    private Rigidbody rgbd;
    private bool isInputEnabled;
    private bool isGoingForward;
    private bool wasPressed;

    private void Awake()
    {
        snake = GetComponent<Snake>();
        rgbd = GetComponent<Rigidbody>();
        InputHandler.SetJoystick(joystick);
    }

    private void Update()
    {
        bool isPressed = InputHandler.IsActive() || InputHandler.Get3DInput() != Vector3.zero;
        bool isPressDown = isPressed && !wasPressed;
        wasPressed = isPressed;

        GameManager.GameState gameState = GameManager.Instance.gameState;
        bool isTutorial = !SaveManager.Instance.state.isTutorialFinished &&
                          (gameState == GameManager.GameState.TUTORIAL || gameState == GameManager.GameState.PAUSED);

        // After TutorialLines pauses at its trigger or changes target, the first press resumes
        // the tutorial with input on.
        if (isTutorial && !isGoingForward && GameManager.Instance.tutorialLines.isFirstDown && isPressDown)
        {
            GameManager.Instance.tutorialLines.isFirstDown = false;
            GameManager.Instance.ResumeGame(GameManager.GameState.TUTORIAL);
            EnableInput();
        }

        if (snake.isDead || (!isInputEnabled && !isGoingForward) ||
            (gameState != GameManager.GameState.GAME && gameState != GameManager.GameState.TUTORIAL))
        {
            rgbd.velocity = Vector3.zero;
            return;
        }

        if (isInputEnabled)
        {
            Vector3 input = InputHandler.Get3DInput();

            // A drag still held when the tutorial's target changed counts on from where it stood
            // then.
            if (isTutorial && GameManager.Instance.tutorialLines.isFirstDown && Input.GetMouseButton(0))
            {
                input = new Vector3(Input.mousePosition.x - GameManager.Instance.tutorialLines.stoppedDragPosition.x, 0f,
                    Input.mousePosition.y - GameManager.Instance.tutorialLines.stoppedDragPosition.y);
            }

            if (input != Vector3.zero)
            {
                float angle = Vector3.Angle(snake.headModel.forward, input);

                if (angle > 0)
                {
                    snake.headModel.rotation = Quaternion.Slerp(snake.headModel.rotation, Quaternion.LookRotation(input),
                        turnSpeed * Time.deltaTime / angle);
                }
            }
        }

        rgbd.velocity = snake.headModel.forward * snake.movementSpeed;
    }

    public void GoForward()
    {
        isGoingForward = true;
    }

    public void EnableInput()
    {
        isInputEnabled = true;
    }

    public void DisableInput()
    {
        isInputEnabled = false;
    }

    public void Stop()
    {
        isGoingForward = false;
        rgbd.velocity = Vector3.zero;
    }

    public void OnGameStopped()
    {
        DisableInput();
        Stop();
    }
}
