// Part of stubs/Phone, the phone stand-in: the device's answers (what the library stand-ins ask through their static
// hooks) and, in one place, what the app did on the device: pages shown, alerts, toasts, loading dialogs, addresses
// opened, shares, notifications, chats and errors.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Plugin.FilePicker;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.LocalNotifications;
using Plugin.Media;
using SkiaSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class PhoneDevice : IDisposable
    {
        public static PhoneDevice Current { get; private set; }

        /// Print each recorded line to the console as it comes (the program does; tests leave it off).
        public bool Echo { get; set; }
        /// Every event in order: "page: ...", "alert: ...", "toast: ...", "loading: ...", "open: ...", "error: ..."...
        public List<string> Log { get; } = new List<string>();
        public event Action<string> Recorded;
        public HeadlessPlatform Platform { get; }
        /// Where the device keeps the app's files (LocalApplicationData, the Application.Properties store, downloads).
        public string DataDir { get; }
        /// The phone's own storage for files the app saves (ISave, ILocalFileProvider).
        public string Storage { get; }
        /// The file a platform service hands the app when asked for "the file at hand" (IFileHelperService.GetFileStreamAsync).
        public string FileAtHand { get; set; }
        public List<string> Shares { get; } = new List<string>();          // the IShare calls: "title | message | file"
        public List<Exception> Errors { get; } = new List<Exception>();      // thrown out of the app's code on the UI thread

        readonly Dictionary<string, int> seen = new Dictionary<string, int>();
        readonly Action<IProgressDialog> opened, closed;
        readonly Action<ToastConfig> toast;
        readonly Action<string, string> toast9;
        readonly AppLog appLog;

        PhoneDevice(HeadlessPlatform platform, string dataDir, string filesDir)
        {
            Platform = platform;
            DataDir = Path.GetFullPath(dataDir);
            Storage = Path.Combine(DataDir, "storage");
            Directory.CreateDirectory(Storage);
            opened = d => Record("loading: " + d.Title);
            closed = d => Record("loading closed: " + d.Title);
            toast = t => Record("toast: " + t.Message);
            toast9 = (title, text) => Record($"toast: {title} {text}".TrimEnd());
            Answer(filesDir);
            Reset();
            UserDialogs.DialogOpened += opened;
            UserDialogs.DialogClosed += closed;
            UserDialogs.ToastShown += toast;
            Forms9Patch.Toast.Shown += toast9;
            platform.Dialogs.Shown += OnDialog;
            System.Diagnostics.Trace.Listeners.Add(appLog = new AppLog(this));
        }

        /// The app's own log (Debug.WriteLine, what a phone shows in its system log) as "log: ..." lines.
        sealed class AppLog : System.Diagnostics.TraceListener
        {
            readonly PhoneDevice device;
            public AppLog(PhoneDevice device) { this.device = device; }
            public override void Write(string message) => WriteLine(message);
            public override void WriteLine(string message) => device.Record("log: " + message);
        }

        /// Sets up the device's answers and recordings on the platform (after HeadlessForms.Init). filesDir may hold
        /// camera.*, gallery.*, pick.* and scan.* (what the camera, gallery, file picker and scanner give); without
        /// them the camera and gallery give a photo made here and the picker gives that photo too.
        public static PhoneDevice Start(HeadlessPlatform platform, string dataDir, string filesDir = null)
        {
            Current?.Dispose();
            return Current = new PhoneDevice(platform, dataDir, filesDir);
        }

        void Answer(string filesDir)
        {
            AppInfo.Name = "RallaDex Vitrine";
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            string File(string name) => filesDir == null ? null
                : Directory.EnumerateFiles(filesDir, name + ".*").OrderBy(f => f).FirstOrDefault();
            var photo = Photo();
            CrossMedia.CameraPhoto = MediaPicker.CameraPhoto = File("camera") ?? photo;
            CrossMedia.GalleryPhoto = File("gallery") ?? photo;
            CrossFilePicker.NextFile = FileAtHand = File("pick") ?? photo;
            var scan = File("scan");
            ZXing.Net.Mobile.Forms.ZXingScannerPage.ImageToScan = scan == null ? null : System.IO.File.ReadAllBytes(scan);
            CrossGeolocator.Fix = new Position(-23.5505, -46.6333);
            Plugin.Fingerprint.CrossFingerprint.Available = false;
            Com.OneSignal.OneSignal.PlayerId = "phone-standin-player";
        }

        /// A photo as a camera gives one: a small JPEG, made once in the device's storage.
        string Photo()
        {
            var path = Path.Combine(Storage, "camera.jpg");
            if (System.IO.File.Exists(path)) return path;
            using (var bitmap = new SKBitmap(64, 48))
            {
                using (var canvas = new SKCanvas(bitmap)) { canvas.Clear(SKColors.SteelBlue); canvas.DrawCircle(32, 24, 12, new SKPaint { Color = SKColors.Orange }); }
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Jpeg, 80))
                using (var file = System.IO.File.Create(path)) data.SaveTo(file);
            }
            return path;
        }

        /// The stand-ins keep their recordings in statics: start each device with them empty.
        void Reset()
        {
            lock (Launcher.Opened) Launcher.Opened.Clear();
            lock (Browser.Opened) Browser.Opened.Clear();
            lock (Share.Requests) Share.Requests.Clear();
            lock (Xamarin.Forms.OpenWhatsApp.Chat.Opened) Xamarin.Forms.OpenWhatsApp.Chat.Opened.Clear();
            lock (Forms9Patch.Toast.History) Forms9Patch.Toast.History.Clear();
            UserDialogs.ClearToasts();
            foreach (var d in UserDialogs.OpenDialogs) d.Dispose();
            foreach (var p in Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack)
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(p).Wait();
            seen["notify"] = CrossLocalNotifications.Scheduled.Count;
        }

        public void Record(string line)
        {
            lock (Log) Log.Add(line);
            if (Echo)       // a stack trace shows its first lines
            {
                var lines = line.Split('\n');
                Console.WriteLine(lines.Length <= 8 ? line : string.Join("\n", lines.Take(8)) + "\n   ...");
            }
            Recorded?.Invoke(line);
        }

        public void RecordError(Exception e)
        {
            lock (Errors) Errors.Add(e);
            Record("error: " + e);
        }

        void OnDialog(object args)
        {
            switch (args)
            {
                case AlertArguments a: Record($"alert: {a.Title} | {a.Message} [{string.Join(" / ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]"); break;
                case ActionSheetArguments s:
                    Record($"action sheet: {s.Title} [{string.Join(" / ", new[] { s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Append(s.Cancel).Where(b => b != null))}]");
                    break;
                case PromptArguments p: Record($"prompt: {p.Title} | {p.Message} [{p.Accept} / {p.Cancel}]"); break;
            }
        }

        /// Records what the app handed the device since the last look (the stand-ins keep lists, not events).
        internal void Look()
        {
            lock (seen)
            {
                New("launcher", Launcher.Opened, u => "open: " + u);
                New("browser", Browser.Opened, u => "browser: " + u);
                New("share", Share.Requests, r => "share: " + (r is ShareFileRequest f ? $"{f.Title} | {f.File?.FullPath}" : $"{r.Title} | {((ShareTextRequest)r).Text}"));
                New("chat", Xamarin.Forms.OpenWhatsApp.Chat.Opened, c => $"chat: {c.Number} | {c.Message}");
                New("uri", Platform.OpenedUris, u => "open: " + u);
                New("notify", CrossLocalNotifications.Scheduled, n => $"notification: {n.Title} | {n.Body} at {n.NotifyTime:yyyy-MM-dd HH:mm}");
            }
        }

        void New<T>(string key, IEnumerable<T> list, Func<T, string> line)
        {
            List<T> items;
            lock (list) items = list.ToList();
            seen.TryGetValue(key, out var n);
            if (items.Count < n) n = 0;
            foreach (var item in items.Skip(n)) Record(line(item));
            seen[key] = items.Count;
        }

        // ---- what tests read ----
        public IReadOnlyList<string> OpenedAddresses => Launcher.Opened.Concat(Browser.Opened).Concat(Platform.OpenedUris.Select(u => u.ToString())).ToList();
        public IReadOnlyList<ShareRequestBase> ShareRequests => Share.Requests.ToList();
        public IReadOnlyList<ScheduledNotification> Notifications => CrossLocalNotifications.Scheduled;
        public IReadOnlyList<string> Toasts => UserDialogs.Toasts.Select(t => t.Message).Concat(Forms9Patch.Toast.History.Select(t => $"{t.Title} {t.Text}".Trim())).ToList();
        public IReadOnlyList<IProgressDialog> LoadingDialogs => UserDialogs.OpenDialogs;
        public IReadOnlyList<AlertArguments> Alerts => Platform.Dialogs.Alerts;
        public IEnumerable<string> Lines(string prefix) { lock (Log) return Log.Where(l => l.StartsWith(prefix)).ToList(); }

        public void Dispose()
        {
            UserDialogs.DialogOpened -= opened;
            UserDialogs.DialogClosed -= closed;
            UserDialogs.ToastShown -= toast;
            Forms9Patch.Toast.Shown -= toast9;
            Platform.Dialogs.Shown -= OnDialog;
            System.Diagnostics.Trace.Listeners.Remove(appLog);
            if (Current == this) Current = null;
        }
    }
}
