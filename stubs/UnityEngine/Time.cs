// Stand-in for the Unity engine (UnityEngine): Time, advanced by the frame loop.
namespace UnityEngine
{
    public static class Time
    {
        public static double timeAsDouble { get; private set; }
        public static float deltaTime { get; private set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        public static float time
        {
            get { return (float)timeAsDouble; }
        }

        public static float unscaledDeltaTime
        {
            get { return deltaTime; }
        }

        // One fixed step a frame: the start runs frames of the fixed length.
        internal static void Advance(float delta)
        {
            timeAsDouble += delta;
            deltaTime = delta;
            fixedDeltaTime = delta;
            frameCount++;
        }

        internal static void Reset()
        {
            timeAsDouble = 0;
            deltaTime = 0;
            frameCount = 0;
        }
    }
}
