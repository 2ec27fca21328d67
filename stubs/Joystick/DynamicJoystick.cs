// Stand-in for DynamicJoystick (from a joystick asset): the joystick appears where a touch goes down and reads the drag from there.
using System;
using UnityEngine;

public class DynamicJoystick : MonoBehaviour
{
    // Drag in pixels that gives full deflection.
    public float radius = 100f;

    [NonSerialized]
    private bool held;

    [NonSerialized]
    private Vector2 startPosition;

    // True while the touch that went down is held.
    public bool IsActive
    {
        get { return held && Input.touchCount > 0; }
    }

    public float GetHorizontal()
    {
        return GetDirection().x;
    }

    public float GetVertical()
    {
        return GetDirection().y;
    }

    void Update()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (!held || touch.phase == TouchPhase.Began)
            {
                startPosition = touch.position;
            }
            held = true;
        }
        else
        {
            held = false;
        }
    }

    // The drag from where the touch went down over the radius, at most 1 long.
    private Vector2 GetDirection()
    {
        if (!IsActive)
        {
            return Vector2.zero;
        }
        Touch touch = Input.GetTouch(0);
        if (touch.phase == TouchPhase.Began)
        {
            // A new touch whose start this frame's Update may not have taken yet: no drag.
            return Vector2.zero;
        }
        Vector2 direction = (touch.position - startPosition) / radius;
        if (direction.magnitude > 1f)
        {
            direction = direction.normalized;
        }
        return direction;
    }
}
