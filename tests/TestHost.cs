using System;
using System.IO;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxlaVo.Tests
{
    /// <summary>Starts the phone's headless Xamarin.Forms platform with a fresh Application and a temporary LocalApplicationData.</summary>
    public static class TestHost
    {
        public static HeadlessPlatform Platform { get; private set; }

        public static void InitForms(string localAppData)
        {
            Directory.CreateDirectory(localAppData);
            // .NET answers LocalApplicationData from XDG_DATA_HOME on Linux, and only for a folder that exists.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localAppData);
            Platform = HeadlessForms.Init();
            Application.Current = new Application();
        }

        public static string TempFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "ixlavo-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
