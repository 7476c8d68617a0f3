// Stand-in for Xamarin.Essentials' Launcher, Browser and Share: off a phone nothing opens; each address the app
// opens and each text or file it shares is recorded here for the phone stand-in and tests to read.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        /// <summary>The addresses the app handed to other apps, in order.</summary>
        public static List<string> Opened { get; } = new List<string>();
        public static Task OpenAsync(string uri) { lock (Opened) Opened.Add(uri); return Task.CompletedTask; }
    }

    public enum BrowserLaunchMode { SystemPreferred }

    public static class Browser
    {
        /// <summary>The addresses the app opened in the browser, in order.</summary>
        public static List<string> Opened { get; } = new List<string>();
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            lock (Opened) Opened.Add(uri.AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public abstract class ShareRequestBase
    {
        public string Title { get; set; }
    }

    public class ShareTextRequest : ShareRequestBase
    {
        public string Text { get; set; }
    }

    public class ShareFile
    {
        public ShareFile(string fullPath) { FullPath = fullPath; }
        public string FullPath { get; }
    }

    public class ShareFileRequest : ShareRequestBase
    {
        public ShareFile File { get; set; }
    }

    public static class Share
    {
        /// <summary>What the app shared (ShareTextRequest or ShareFileRequest), in order.</summary>
        public static List<ShareRequestBase> Requests { get; } = new List<ShareRequestBase>();
        public static Task RequestAsync(ShareTextRequest request) => Record(request);
        public static Task RequestAsync(ShareFileRequest request) => Record(request);
        private static Task Record(ShareRequestBase request) { lock (Requests) Requests.Add(request); return Task.CompletedTask; }
    }
}
