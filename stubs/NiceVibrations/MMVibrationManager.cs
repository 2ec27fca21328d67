// Stand-in for NiceVibrations (MoreMountains.NiceVibrations): the phone's vibration motor; each call prints one console line.
using System;

namespace MoreMountains.NiceVibrations
{
    public enum HapticTypes
    {
        LightImpact
    }

    public static class MMVibrationManager
    {
        public static void iOSInitializeHaptics()
        {
            Console.WriteLine("[haptics] iOS haptics initialized");
        }

        public static void Vibrate()
        {
            Console.WriteLine("[haptics] Vibrate");
        }

        public static void Haptic(HapticTypes type)
        {
            Console.WriteLine("[haptics] " + type);
        }
    }
}
