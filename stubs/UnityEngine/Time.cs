// Stand-in for the Unity engine (UnityEngine): Time, advanced by the frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static double timeAsDouble { get; private set; }
        public static float deltaTime { get; private set; }

        // One fixed step a frame: the start runs frames of the fixed length.
        internal static void Advance(float delta)
        {
            timeAsDouble += delta;
            deltaTime = delta;
        }

        internal static void Reset()
        {
            timeAsDouble = 0;
            deltaTime = 0;
        }
    }
}
