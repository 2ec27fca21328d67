/*
 * Static input helpers that merge keyboard axes with one shared on-screen joystick and report
 * touch edges. LateUpdate stores each frame's touch state after every Update has run. That lets
 * GetTouchDown and GetTouchUp, called during Update, compare the current touch with the previous
 * frame.
 */
using UnityEngine;

public class InputHandler : MonoBehaviour
{
    private static DynamicJoystick _joystick;
    private static bool _previousTouch; 
    
    void LateUpdate()
    {
        _previousTouch = GetTouch();
    }
    
    public static float GetHorizontal()
    {
        float horizontal = Input.GetAxisRaw("Horizontal");
        if(_joystick)
        {
            horizontal += _joystick.GetHorizontal();
        }
        // Keyboard and joystick values add before clamping: 1 plus 0.6 gives 1.6, which is
        // returned as 1.
        return Mathf.Clamp(horizontal, -1, 1);
    }
    
    public static float GetVertical()
    {
        float vertical = Input.GetAxisRaw("Vertical");
        if(_joystick)
        {
            vertical += _joystick.GetVertical();
        }
        return Mathf.Clamp(vertical, -1, 1);
    }

    public static Vector3 Get3DInput()
    {
        return new Vector3(GetHorizontal(), 0f, GetVertical());
    }
    
    public static bool IsActive()
    {
        return _joystick.IsActive ||
               Input.GetKey(KeyCode.A) ||
               Input.GetKey(KeyCode.W) ||
               Input.GetKey(KeyCode.S) ||
               Input.GetKey(KeyCode.D);
    }
    
    public static void SetJoystick(DynamicJoystick dynamicJoystick)
    {
        // The first registered joystick is kept and any later one's GameObject is destroyed.
        // Unity's null check treats a destroyed joystick as null, so a replacement can then
        // register.
        if(_joystick == null)
        {
            _joystick = dynamicJoystick;
        }
        else
        {
            Destroy(dynamicJoystick.gameObject);
        }
    }
    
    public static bool GetTouch()
    {
        return Input.touchCount > 0;
    }

    public static bool GetTouchDown()
    {
        return !_previousTouch && GetTouch();
    }

    public static bool GetTouchUp()
    {
        return _previousTouch && !GetTouch();
    }

    public static Vector2 GetTouchPosition()
    {
        return Input.GetTouch(0).position;
    }
}
