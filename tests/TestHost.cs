using System;
using System.IO;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxlaVo.Tests
{
    /// <summary>Starts the phone's headless Xamarin.Forms platform with a new IxlaVo.App and a temporary LocalApplicationData.</summary>
    public static class TestHost
    {
        public static HeadlessPlatform Platform { get; private set; }

        public static void InitForms(string localAppData)
        {
            Directory.CreateDirectory(localAppData);
            // .NET answers LocalApplicationData from XDG_DATA_HOME on Linux, and only for a folder that exists.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
            Platform = HeadlessForms.Init();
            // The app's own Application: its resources (colours, styles) and start-up settings, without starting it.
            Application.Current = new IxlaVo.App();
        }

        public static string TempFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixlavo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
