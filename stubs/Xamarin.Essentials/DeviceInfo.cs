// Stand-in for Xamarin.Essentials' AppInfo, DeviceInfo (DevicePlatform), VersionTracking, DeviceDisplay
// (DisplayInfo) and Vibration: the answers are what the phone stand-in set here; vibrations are recorded.
using System.Collections.Generic;

namespace Xamarin.Essentials
{
    public static class AppInfo
    {
        /// <summary>The app's name on the phone; set by the phone stand-in.</summary>
        public static string Name { get; set; } = "RallaDex Vitrine";
    }

    public readonly struct DevicePlatform
    {
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        private readonly string name;
        private DevicePlatform(string name) { this.name = name; }
        public override string ToString() => name;
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static string Manufacturer { get; set; } = "Stand-in";
        public static string Model { get; set; } = "Headless phone";
    }

    public static class VersionTracking
    {
        public static string CurrentVersion { get; set; } = "1.0";
        public static string CurrentBuild { get; set; } = "1";
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density) { Width = width; Height = height; Density = density; }
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, 2.625);
    }

    public static class Vibration
    {
        /// <summary>Each vibration the app asked for, in milliseconds.</summary>
        public static List<double> Vibrations { get; } = new List<double>();
        public static void Vibrate(double duration) { lock (Vibrations) Vibrations.Add(duration); }
    }
}
