using System.Collections;
using UnityEngine;

/// <summary>
/// One part of a snake's body (the BodyPart pool's script), spawned under the snake's parent.
/// Each gapOverTime it sets out from where it stands to where the part ahead of it (the head, for
/// order 0) stands then, and arrives as the next interval begins, so the body traces the head's
/// path. myOrder is kept equal to the part's index in the snake's bodyParts.
/// </summary>
public class SnakeBody : MonoBehaviour
{
    public MeshRenderer skinCubeRenderer;

    [HideInInspector]
    public int myOrder;
    [HideInInspector]
    public Snake mySnake;
    [HideInInspector]
    public Transform thisTransform;

    /// <summary>
    /// Seconds an extra part (growth past maxLevel) stays before it takes itself off again; each
    /// later part of the same batch stays one gapOverTime longer.
    /// </summary>
    private float extraPartLifeTime = 1f;
    private Vector3 startPos, targetPos;
    private float moveTime;

    private void Awake()
    {
        thisTransform = transform;
    }

    /// <summary>
    /// order: the part's place in the body; index: its place in the batch being spawned; extra:
    /// it is growth past maxLevel and leaves again; startAtPartAhead: it starts where the part
    /// ahead of it stands (a new tail part starts at the tail), else where it was spawned.
    /// </summary>
    public void SetBodyPart(int order, int index, bool extra, bool startAtPartAhead)
    {
        myOrder = order;
        mySnake = thisTransform.parent.GetComponentInChildren<Snake>();

        if (startAtPartAhead && order > 0)
        {
            thisTransform.position = mySnake.bodyParts[order - 1].thisTransform.position;
            thisTransform.rotation = mySnake.bodyParts[order - 1].thisTransform.rotation;
        }

        startPos = thisTransform.position;
        targetPos = startPos;
        moveTime = 0;
        skinCubeRenderer.material = mySnake.snakeMaterial;
        SetScale();

        if (extra)
        {
            StartCoroutine(RemoveExtraPart(extraPartLifeTime + index * mySnake.gapOverTime));
        }
    }

    private IEnumerator RemoveExtraPart(float delay)
    {
        yield return new WaitForSeconds(delay);

        mySnake.RemoveBodyPart(gameObject, myOrder);
    }

    public void SetTargetPos()
    {
        startPos = thisTransform.position;
        targetPos = myOrder == 0 ? mySnake.thisTransform.position : mySnake.bodyParts[myOrder - 1].thisTransform.position;
        moveTime = 0;

        if (targetPos != startPos)
        {
            thisTransform.rotation = Quaternion.LookRotation(targetPos - startPos);
        }
    }

    public void CustomFixedUpdate(float deltaTime)
    {
        moveTime += deltaTime;
        thisTransform.position = Vector3.Lerp(startPos, targetPos, moveTime / mySnake.gapOverTime);
    }

    public void SetScale()
    {
        thisTransform.localScale = mySnake.thisTransform.localScale;
    }

    public void SetGhostScale()
    {
        SetScale();
    }
}
