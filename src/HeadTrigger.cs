/*
 * Detects the snake's head touching one of its own body parts and asks the Snake to check joint
 * points at that part. Each qualifying hit opens a 0.3-second window, and every later hit restarts
 * it. Inside that window a check runs only when the part's order jumps by more than 4.
 */
using System.Collections;
using UnityEngine;

public class HeadTrigger : MonoBehaviour
{
    private Snake mySnake;
    private SnakeBody collidedBodyPart;
    private bool checkedJointPoints = false;
    private int lastCollidedBodyPartOrder = 0;
    /// <summary>
    /// The wait is cached once: 1.5 / 5 = 0.3 seconds.
    /// </summary>
    private WaitForSeconds wfs = new WaitForSeconds(1.5f / 5f);
    private Coroutine checkedJointPointsTimerCoroutine;

    void Awake()
    {
        mySnake = transform.parent.GetComponent<Snake>();
    }

    void OnEnable()
    {
        checkedJointPoints = false;
        lastCollidedBodyPartOrder = 0;
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("BodyPart"))
        {
            collidedBodyPart = other.GetComponent<SnakeBody>();

            // Only parts under the head's grandparent count, and orders of 2 and below are
            // ignored.
            if (collidedBodyPart != null && other.transform.parent == transform.parent.parent && collidedBodyPart.myOrder > 2)
            {
                // Inside the window with a last order of 10, order 13 is skipped but 15 or 5 runs.
                // A last order of 0 means no hit since enable, because stored orders are always
                // above 2.
                if (!checkedJointPoints || lastCollidedBodyPartOrder == 0 || lastCollidedBodyPartOrder < collidedBodyPart.myOrder - 4 || lastCollidedBodyPartOrder > collidedBodyPart.myOrder + 4)
                {
                    mySnake.CheckJointPoints(collidedBodyPart.transform.position, collidedBodyPart.myOrder);
                }
                if (checkedJointPointsTimerCoroutine != null)
                {
                    StopCoroutine(checkedJointPointsTimerCoroutine);
                }
                checkedJointPointsTimerCoroutine = StartCoroutine(CheckedJointPointsTimer());
                lastCollidedBodyPartOrder = collidedBodyPart.myOrder;
            }
        }
    }

    IEnumerator CheckedJointPointsTimer()
    {
        checkedJointPoints = true;
        yield return wfs;
        checkedJointPoints = false;
    }
}
