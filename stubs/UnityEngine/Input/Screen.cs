// Stand-in for UnityEngine.Screen / Resolution / RefreshRate / FullScreenMode / QualitySettings (Unity engine): a 1920x1080 screen that keeps the settings it is given.
using System;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value => denominator == 0 ? 0.0 : (double)numerator / denominator;
        public override string ToString() => value.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public RefreshRate refreshRateRatio { get; set; }
    }

    public sealed class Screen
    {
        static readonly RefreshRate Hz60 = new RefreshRate { numerator = 60, denominator = 1 };
        static Resolution Res(int w, int h) => new Resolution { width = w, height = h, refreshRateRatio = Hz60 };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static bool fullScreen
        {
            get => fullScreenMode != FullScreenMode.Windowed;
            set => fullScreenMode = value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed;
        }
        public static Resolution currentResolution => Res(1920, 1080);
        public static Resolution[] resolutions => new[] { Res(1280, 720), Res(1366, 768), Res(1600, 900), Res(1680, 1050), Res(1920, 1080) };
        /// <summary>
        /// The new size shows in width and height at once here; in Unity the switch happens only
        /// when the current frame is finished.
        /// </summary>
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public sealed class QualitySettings : Object
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
