/*
 * On a physical collision with an uneaten object tagged Target, credits the target's eatScore to
 * the Snake found under this object's parent. It then despawns the target with that snake's
 * property index.
 */
using UnityEngine;

public class MeshColliderDetector : MonoBehaviour
{
    private Snake ownerSnake, collidedSnake;
    private Target collidedTarget;

    void Awake()
    {
        ownerSnake = transform.parent.GetComponentInChildren<Snake>();
    }

    void OnCollisionEnter(Collision collision)
    {
        if(collision.gameObject.CompareTag("Target"))
        {
            collidedTarget = collision.gameObject.GetComponent<Target>();
            if (collidedTarget != null && !collidedTarget.isEaten)
            {
                ownerSnake.AddEatScore(collidedTarget.eatScore, false, false);
                collidedTarget.Despawn(ownerSnake.snakePropertyIndex, true);
            }
        }
    }
}
