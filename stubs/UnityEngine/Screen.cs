// Stand-in for UnityEngine's Screen and SleepTimeout: a fixed 1280x720 screen (headless engine stand-in).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1280; } }

        public static int height { get { return 720; } }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
