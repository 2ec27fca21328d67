using System.Collections;
using UnityEngine;

/// <summary>
/// A capturable object of a level (or of the tutorial). A target with more than one collider is
/// an obstacle to the AI; colliderArray[0] is its footprint. Eating it only turns it off, so the
/// level's target list, read once at start, stays valid and OnGameEnded can put it back.
/// </summary>
public class Target : MonoBehaviour
{
    public int eatScore;
    public MeshRenderer meshRenderer;
    public Collider[] colliderArray;

    [HideInInspector]
    public Transform thisTransform;
    [HideInInspector]
    public bool isEaten;

    /// <summary>
    /// Seconds the eaten target shrinks, in the eater's colour, before it is hidden.
    /// </summary>
    private float eatAnimTime = 0.3f;
    private Material defaultMaterial;
    private Vector3 defaultScale;
    private Vector3 savedPosition;
    private Coroutine eatCoroutine;

    private void Awake()
    {
        thisTransform = transform;
        defaultMaterial = meshRenderer.material;
        defaultScale = thisTransform.localScale;
        savedPosition = thisTransform.position;
    }

    /// <summary>
    /// Eats the target for the snake wearing snakeProperties[snakePropertyIndex]: shown, it
    /// shrinks in that snake's eat colour; otherwise (an AI eating off screen) it just vanishes.
    /// </summary>
    public void Despawn(int snakePropertyIndex, bool showEatAnim)
    {
        isEaten = true;
        SetColliders(false);

        if (showEatAnim && gameObject.activeInHierarchy)
        {
            meshRenderer.material = GameManager.Instance.snakeProperties[snakePropertyIndex].targetEatMaterial;
            eatCoroutine = StartCoroutine(EatAnim());
        }
        else
        {
            meshRenderer.enabled = false;
        }
    }

    private IEnumerator EatAnim()
    {
        for (float time = 0; time < eatAnimTime; time += Time.deltaTime)
        {
            thisTransform.localScale = Vector3.Lerp(defaultScale, Vector3.zero, time / eatAnimTime);
            yield return null;
        }

        meshRenderer.enabled = false;
        thisTransform.localScale = defaultScale;
        eatCoroutine = null;
    }

    /// <summary>
    /// Keeps where the target stands when a capture mesh is drawn, for ResetForGhost.
    /// </summary>
    public void OnDrawMesh()
    {
        savedPosition = thisTransform.position;
    }

    /// <summary>
    /// The tutorial ghost's pretend eat: the target disappears but is not eaten, so the player can
    /// still capture it.
    /// </summary>
    public void EatWithGhost()
    {
        meshRenderer.enabled = false;
    }

    public void ResetForGhost()
    {
        if (!isEaten)
        {
            thisTransform.position = savedPosition;
            meshRenderer.enabled = true;
        }
    }

    /// <summary>
    /// Puts the target back uneaten with its colliders off; ActivateColliders then turns on only
    /// the played level's.
    /// </summary>
    public void OnGameEnded()
    {
        if (eatCoroutine != null)
        {
            StopCoroutine(eatCoroutine);
            eatCoroutine = null;
        }

        isEaten = false;
        thisTransform.localScale = defaultScale;
        meshRenderer.material = defaultMaterial;
        meshRenderer.enabled = true;
        SetColliders(false);
    }

    public void ActivateColliders()
    {
        SetColliders(true);
    }

    private void SetColliders(bool isEnabled)
    {
        for (int i = 0; i < colliderArray.Length; i++)
        {
            colliderArray[i].enabled = isEnabled;
        }
    }
}
