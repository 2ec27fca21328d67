using DG.Tweening;
using UnityEngine;

/// <summary>
/// A marker over a level's targets for the menu view; hidden once a round starts.
/// </summary>
public class TargetIcon : MonoBehaviour
{
    public void Deactivate(float delay)
    {
        DOVirtual.DelayedCall(delay, () =>
        {
            gameObject.SetActive(false);
        });
    }
}
