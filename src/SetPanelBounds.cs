using UnityEngine;

/// <summary>
/// Screen safe area, the part of the screen clear of notches and rounded corners.
/// </summary>
public class SetPanelBounds : MonoBehaviour
{
    public static Rect GetSafeArea()
    {
        return Screen.safeArea;
    }
}
