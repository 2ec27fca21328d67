// Stand-in for the Unity engine (UnityEngine): Input. The start sets the keys held and the touch from the user's
// typed commands; a touch also counts as the left mouse button, as on a phone.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, A, D, S, W, Escape, LeftArrow, RightArrow, UpArrow, DownArrow
    }

    /// <summary>
    /// Only three phases exist here: a lifted finger just leaves touchCount at 0, with no Ended or
    /// Canceled touch as Unity gives.
    /// </summary>
    public enum TouchPhase
    {
        Began, Moved, Stationary
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> heldLastFrame = new HashSet<KeyCode>();
        private static Vector2? touch;
        private static Vector2? touchLastFrame;
        private static Vector2 lastPosition;

        // ---- set by the start ----

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
            {
                held.Add(key);
            }
            else
            {
                held.Remove(key);
            }
        }

        public static void SetTouch(Vector2? position)
        {
            touch = position;
            if (position.HasValue)
            {
                lastPosition = position.Value;
            }
        }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            heldLastFrame.UnionWith(held);
            touchLastFrame = touch;
        }

        internal static void Reset()
        {
            held.Clear();
            heldLastFrame.Clear();
            touch = null;
            touchLastFrame = null;
            lastPosition = Vector2.zero;
        }

        // ---- read by the game ----

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return held.Contains(key) && !heldLastFrame.Contains(key);
        }

        /// <summary>
        /// An axis name other than Horizontal or Vertical gives 0 here, where Unity throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            if (axisName == "Horizontal")
            {
                return (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
            }
            if (axisName == "Vertical")
            {
                return (GetKey(KeyCode.W) || GetKey(KeyCode.UpArrow) ? 1f : 0f) - (GetKey(KeyCode.S) || GetKey(KeyCode.DownArrow) ? 1f : 0f);
            }
            return 0f;
        }

        public static int touchCount
        {
            get { return touch.HasValue ? 1 : 0; }
        }

        public static Touch GetTouch(int index)
        {
            TouchPhase phase = !touchLastFrame.HasValue ? TouchPhase.Began : touchLastFrame.Value == touch.Value ? TouchPhase.Stationary : TouchPhase.Moved;
            return new Touch { fingerId = 0, position = touch.Value, phase = phase };
        }

        public static bool GetMouseButton(int button)
        {
            return button == 0 && touch.HasValue;
        }

        public static Vector3 mousePosition
        {
            get { return lastPosition; }
        }
    }
}
