// Headless stand-in for a Xamarin.Forms 5 platform (no renderers, no Android/iOS).
// Replaces Forms.Init(): IPlatformServices + DeviceInfo + Ticker + ISystemResourcesProvider + IDeserializer,
// a virtual clock for Device.StartTimer and animations, a "UI thread" SynchronizationContext,
// and capture of DisplayAlert / DisplayActionSheet / DisplayPromptAsync.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public sealed class HeadlessOptions
    {
        public string RuntimePlatform { get; set; } = Device.Android;   // what Device.RuntimePlatform / OnPlatform see
        public TargetIdiom Idiom { get; set; } = TargetIdiom.Phone;
        public OSAppTheme Theme { get; set; } = OSAppTheme.Light;
        public Size ScreenSize { get; set; } = new Size(360, 640);       // dp
        public double ScalingFactor { get; set; } = 3;
        /// false = like a phone in power-save mode: every animation jumps to its end at once
        /// (awaited ScaleTo/FadeTo complete synchronously and return true = "cancelled").
        public bool AnimationsEnabled { get; set; } = true;
    }

    public static class HeadlessForms
    {
        public static HeadlessPlatform Platform { get; private set; }

        /// Call instead of Forms.Init(), before `new App()`.
        public static HeadlessPlatform Init(HeadlessOptions options = null)
        {
            if (Platform != null)             // MessagingCenter and Log are static: stop the previous test's capture
            {
                Platform.Dialogs.Detach();
                Log.Listeners.Remove(Platform.LogListener);
            }
            var p = Platform = new HeadlessPlatform(options ?? new HeadlessOptions());
            p.Dialogs.Attach();
            Log.Listeners.Add(p.LogListener);   // binding errors etc. ("Binding: 'X' property not found on ...")
            Device.PlatformServices = p;
            Device.Info = new HeadlessDeviceInfo(p.Options);
            Device.SetIdiom(p.Options.Idiom);
            Device.SetFlowDirection(FlowDirection.LeftToRight);
            Device.SetFlags(Array.Empty<string>());
            Ticker.SetDefault(null);          // Ticker.Default is cached statically: drop the previous test's one
            Ticker.SetDefault(p.Ticker);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HeadlessSystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(p.PropertyStore);
            return p;
        }
    }

    public sealed class HeadlessPlatform : IPlatformServices
    {
        sealed class TimerEntry { public TimeSpan Due, Interval; public Func<bool> Callback; }
        readonly List<TimerEntry> _timers = new List<TimerEntry>();
        int _pumping;
        int _uiThread = Environment.CurrentManagedThreadId;   // the thread that drives the UI (Init, then Run/AdvanceTime/...)
        void Own() => _uiThread = Environment.CurrentManagedThreadId;

        public HeadlessPlatform(HeadlessOptions options)
        {
            Options = options;
            Ticker = new HeadlessTicker(this) { Enabled = options.AnimationsEnabled };
            LogListener = new DelegateLogListener((category, message) => { lock (Warnings) Warnings.Add($"{category}: {message}"); });
        }

        public List<string> Warnings { get; } = new List<string>();   // Xamarin.Forms.Internals.Log output
        internal LogListener LogListener { get; }

        public HeadlessOptions Options { get; }
        public HeadlessTicker Ticker { get; }
        public HeadlessMainLoop MainLoop { get; } = new HeadlessMainLoop();
        public HeadlessPropertyStore PropertyStore { get; } = new HeadlessPropertyStore();
        public HeadlessDialogs Dialogs { get; } = new HeadlessDialogs();
        public TimeSpan Now { get; private set; }                 // virtual clock
        public List<Uri> OpenedUris { get; } = new List<Uri>();
        public bool QuitRequested { get; private set; }
        public bool AutoPump { get; set; } = true;                // on the driving thread BeginInvokeOnMainThread runs at once

        // ---- IPlatformServices ----
        public bool IsInvokeRequired => false;                    // every thread counts as the UI thread
        public OSAppTheme RequestedTheme => Options.Theme;
        public string RuntimePlatform => Options.RuntimePlatform;
        public void BeginInvokeOnMainThread(Action action)
        {
            MainLoop.Post(_ => action(), null);
            // Only the driving thread pumps at once; calls from workers (or the finalizer thread, see ~Tweener)
            // wait in the queue for the next Run/RunPending/AdvanceTime/RunUntil.
            if (AutoPump && Environment.CurrentManagedThreadId == _uiThread && Interlocked.CompareExchange(ref _pumping, 1, 0) == 0)
                try { MainLoop.RunPending(); } finally { _pumping = 0; }
        }
        public Ticker CreateTicker() => Ticker;
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();   // DependencyService scans these
        public string GetHash(string input) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input)));
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {   // Android's values
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
            NamedSize.Body => 16, NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Title => 24,
            NamedSize.Subtitle => 16, _ => 14,
        };
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken ct) =>
            uri.IsFile ? Task.FromResult<Stream>(File.OpenRead(uri.LocalPath))
                       : Task.FromException<Stream>(new NotSupportedException($"headless: no network for {uri}"));
        public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessStorage();
        public void OpenUriAction(Uri uri) => OpenedUris.Add(uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (interval < TimeSpan.FromMilliseconds(1)) interval = TimeSpan.FromMilliseconds(1);
            lock (_timers) _timers.Add(new TimerEntry { Due = Now + interval, Interval = interval, Callback = callback });
        }
        public void QuitApplication() => QuitRequested = true;
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(Math.Min(widthConstraint, 100), Math.Min(heightConstraint, 40)));

        // ---- driving ----
        /// Run code "on the UI thread": await-continuations inside it come back to the main loop.
        public void Run(Action action) { Own(); MainLoop.Run(action); MainLoop.RunPending(); }
        public int RunPending() { Own(); return MainLoop.RunPending(); }
        /// Pump the main loop until a condition holds (for app code that awaits real background work, e.g. Task.Run).
        public void RunUntil(Func<bool> condition, TimeSpan? timeout = null)
        {
            Own();
            var deadline = DateTime.UtcNow + (timeout ?? TimeSpan.FromSeconds(10));
            while (true)
            {
                MainLoop.RunPending();
                if (condition()) return;
                if (DateTime.UtcNow > deadline) throw new TimeoutException("headless: condition not met");
                Thread.Sleep(1);
            }
        }

        /// Move the virtual clock: fires due Device.StartTimer callbacks and 16 ms animation frames in order.
        public void AdvanceTime(TimeSpan span)
        {
            Own();
            var end = Now + span;
            MainLoop.RunPending();
            while (true)
            {
                TimerEntry next = null;
                lock (_timers) foreach (var t in _timers) if (t.Due <= end && (next == null || t.Due < next.Due)) next = t;
                bool frameDue = Ticker.IsRunning && Ticker.NextFrame <= end && (next == null || Ticker.NextFrame <= next.Due);
                // frames and timer callbacks run on the caller's SynchronizationContext (not MainLoop): an await
                // continuation captured there then resumes inline; ones captured on MainLoop are drained just below
                if (frameDue) { Now = Ticker.NextFrame; Ticker.Tick(); }
                else if (next != null)
                {
                    Now = next.Due;
                    bool again = next.Callback();
                    lock (_timers) { if (again) next.Due = Now + next.Interval; else _timers.Remove(next); }
                }
                else break;
                MainLoop.RunPending();
            }
            Now = end;
        }
        public int PendingTimers { get { lock (_timers) return _timers.Count; } }
    }

    /// A single-threaded "UI thread": Post queues, RunPending drains (with itself as SynchronizationContext.Current).
    public sealed class HeadlessMainLoop : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback, object)> _queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;
        public int Pending => _queue.Count;
        public void Run(Action action)
        {
            var prev = Current;
            SetSynchronizationContext(this);
            try { action(); } finally { SetSynchronizationContext(prev); }
        }
        public int RunPending(int max = 100_000)
        {
            int n = 0;
            Run(() => { while (n < max && _queue.TryDequeue(out var item)) { n++; item.Item1(item.Item2); } });
            return n;
        }
    }

    /// Animation ticker driven by the virtual clock (HeadlessPlatform.AdvanceTime) or FinishAll().
    public sealed class HeadlessTicker : Ticker
    {
        public static readonly TimeSpan FrameLength = TimeSpan.FromMilliseconds(16);
        readonly HeadlessPlatform _platform;
        internal HeadlessTicker(HeadlessPlatform platform) => _platform = platform;
        public bool Enabled { get; set; } = true;
        public override bool SystemEnabled => Enabled;     // false => Tweener finishes immediately
        public bool IsRunning { get; private set; }
        public TimeSpan NextFrame { get; private set; }
        protected override void EnableTimer() { IsRunning = true; NextFrame = _platform.Now + FrameLength; }
        protected override void DisableTimer() => IsRunning = false;
        internal void Tick() { NextFrame += FrameLength; SendSignals((int)FrameLength.TotalMilliseconds); }
        /// Jump every running animation (and ones chained after it by await) to its end.
        public void FinishAll()
        {
            for (int i = 0; i < 1000 && IsRunning; i++) { SendFinish(); _platform.MainLoop.RunPending(); }
        }
    }

    public sealed class HeadlessDeviceInfo : DeviceInfo
    {
        readonly HeadlessOptions _o;
        public HeadlessDeviceInfo(HeadlessOptions o) { _o = o; CurrentOrientation = DeviceOrientation.Portrait; }
        public override Size PixelScreenSize => new Size(_o.ScreenSize.Width * _o.ScalingFactor, _o.ScreenSize.Height * _o.ScalingFactor);
        public override Size ScaledScreenSize => _o.ScreenSize;
        public override double ScalingFactor => _o.ScalingFactor;
    }

    /// Application's constructor asks DependencyService for this (Device.Styles.* keys).
    public sealed class HeadlessSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            Style S(double size) => new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = size } } };
            return new ResourceDictionary
            {
                [Device.Styles.TitleStyleKey] = S(24), [Device.Styles.SubtitleStyleKey] = S(16),
                [Device.Styles.BodyStyleKey] = S(16), [Device.Styles.CaptionStyleKey] = S(12),
                [Device.Styles.ListItemTextStyleKey] = S(16), [Device.Styles.ListItemDetailTextStyleKey] = S(14),
            };
        }
    }

    /// Application.Properties persistence; round-trips through DataContractSerializer like the Android/iOS backends,
    /// so values that would not survive on a device fail here too.
    public sealed class HeadlessPropertyStore : IDeserializer
    {
        readonly DataContractSerializer _dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
        string _file;
        public byte[] Saved { get; set; }
        public int SaveCount { get; private set; }
        /// The file the store lives in, as on a phone (null: memory only). Setting it loads what the file holds.
        public string FilePath
        {
            get => _file;
            set { _file = value; if (value != null && File.Exists(value)) Saved = File.ReadAllBytes(value); }
        }
        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (Saved == null) return Task.FromResult<IDictionary<string, object>>(null);
            using var ms = new MemoryStream(Saved);
            return Task.FromResult<IDictionary<string, object>>((Dictionary<string, object>)_dcs.ReadObject(ms));
        }
        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            using var ms = new MemoryStream();
            _dcs.WriteObject(ms, new Dictionary<string, object>(properties));
            lock (_dcs)
            {
                Saved = ms.ToArray();
                SaveCount++;
                if (_file != null) { File.WriteAllBytes(_file + ".tmp", Saved); File.Move(_file + ".tmp", _file, true); }
            }
            return Task.CompletedTask;
        }
    }

    /// UriImageSource's static constructor calls GetUserStoreForApplication(): keep a real (temp) folder behind it.
    public sealed class HeadlessStorage : IIsolatedStorageFile
    {
        static readonly string Root = Path.Combine(Path.GetTempPath(), "xf-headless-store");
        static string P(string path) => Path.Combine(Root, path);
        public Task CreateDirectoryAsync(string path) { Directory.CreateDirectory(P(path)); return Task.CompletedTask; }
        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(P(path)));
        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(P(path)));
        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(P(path))));
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(P(path)));
            return Task.FromResult<Stream>(new FileStream(P(path), mode, access, share));
        }
    }

    /// Page.DisplayAlert & co. only publish a MessagingCenter message (and only once page.IsPlatformEnabled);
    /// a renderer would show a dialog. Here they are recorded and answered by a responder or later by the test.
    public sealed class HeadlessDialogs
    {
        public List<AlertArguments> Alerts { get; } = new List<AlertArguments>();
        public List<ActionSheetArguments> ActionSheets { get; } = new List<ActionSheetArguments>();
        public List<PromptArguments> Prompts { get; } = new List<PromptArguments>();
        /// return null to leave the dialog open (answer later with args.SetResult)
        public Func<AlertArguments, bool?> AlertResponder { get; set; }
        public Func<ActionSheetArguments, string> ActionSheetResponder { get; set; }
        public Func<PromptArguments, string> PromptResponder { get; set; }
        /// Raised with the AlertArguments, ActionSheetArguments or PromptArguments of each dialog, before it is answered.
        public event Action<object> Shown;

        internal void Attach()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) =>
            { Alerts.Add(a); Shown?.Invoke(a); if (AlertResponder?.Invoke(a) is bool r) a.SetResult(r); });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (_, a) =>
            { ActionSheets.Add(a); Shown?.Invoke(a); if (ActionSheetResponder?.Invoke(a) is string r) a.SetResult(r); });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (_, a) =>
            { Prompts.Add(a); Shown?.Invoke(a); if (PromptResponder?.Invoke(a) is string r) a.SetResult(r); });
        }

        internal void Detach()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }
    }
}
