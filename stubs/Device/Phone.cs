// Stand-in for the Android platform under Xamarin.Forms (what Forms.Init, the activity and the renderers do on a
// phone): platform services, one main thread with its dispatcher, timers on the device clock, HTTP requests in
// flight, pages appearing and disappearing, alerts, the back key and native messages such as toasts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn
{
    public static class Phone
    {
        static readonly object gate = new object();
        static readonly Queue<(Action action, bool work)> queue = new Queue<(Action, bool)>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly Stopwatch watch = Stopwatch.StartNew();
        static readonly object subscriber = new object();
        static Thread main;
        static bool running;
        static TimeSpan skipped;
        static int http;
        static List<Page> shown = new List<Page>();

        internal static long Activity;   // app work items and timer ticks run so far
        internal static Exception Crash; // what escaped app code on the main thread
        internal static bool Closed;     // the app went to the background
        internal static readonly List<object> Dialogs = new List<object>();  // open alerts, action sheets, prompts
        internal static readonly List<string> Messages = new List<string>(); // native messages not yet printed

        class Timer { public TimeSpan Due, Interval; public Func<bool> Callback; }

        // What Forms.Init does on the phone; safe to call more than once.
        public static void Init()
        {
            lock (gate)
            {
                if (main != null) return;
                main = new Thread(Loop) { IsBackground = true, Name = "main" };
            }
            main.Start();
            var services = new Services();
            Device.PlatformServices = services;
            Device.Info = new Info();
            Device.SetIdiom(TargetIdiom.Phone);
            Device.SetFlags(new string[0]);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DependencyService.RegisterSingleton<IDeserializer>(services);
            DeviceState.MainThreadInvoker = a => { if (IsMainThread) a(); else Post(a); };
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (p, a) => AddDialog(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (p, a) => AddDialog(a));
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (p, a) => AddDialog(a));
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Console.WriteLine("CRASH: " + e.ExceptionObject);
        }

        // What Android's own back handling does once the app lets it: the top modal page or the main page handles
        // the key (a NavigationPage pops), else the app goes to the background.
        public static void GoBack()
        {
            if (!IsMainThread) { Invoke(() => { GoBack(); return 0; }, true); return; }
            var app = Application.Current;
            var modals = app?.MainPage?.Navigation.ModalStack;
            var root = modals == null ? null : modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
            if (root == null || !root.SendBackButtonPressed()) Closed = true;
        }

        // As Android does when the app sets a new main page: the new page replaces the whole window, so the modal pages
        // shown over the old one go with it.
        internal static void NewWindowOnMainPage(Application app)
        {
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                var navigation = app.MainPage.Navigation;
                for (int i = navigation.ModalStack.Count; i > 0; i--) navigation.PopModalAsync(false);
            };
        }

        // A native message (e.g. ShowMessage("TOAST", "Saved")), printed with the next screen as "TOAST Saved".
        public static void ShowMessage(string kind, string text)
        {
            lock (Messages) Messages.Add(kind + " " + text);
        }

        static void AddDialog(object args)
        {
            lock (Dialogs) Dialogs.Add(args);
        }

        internal static bool IsMainThread => Thread.CurrentThread == main;

        internal static void Post(Action action, bool work = true)
        {
            lock (gate) { queue.Enqueue((action, work)); Monitor.PulseAll(gate); }
        }

        // Runs f on the main thread and waits for it; an exception in it is an app crash (default is returned), and
        // so is a main thread that does not answer within 30 s ("application not responding").
        internal static T Invoke<T>(Func<T> f, bool work)
        {
            if (IsMainThread) return f();
            T result = default;
            var done = new ManualResetEventSlim();
            Post(() => { try { result = f(); } finally { done.Set(); } }, work);
            if (!done.Wait(TimeSpan.FromSeconds(30)) && Crash == null) Crash = new TimeoutException("Application not responding: the main thread is blocked");
            return result;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            while (true)
            {
                (Action action, bool work) item = default;
                Timer timer = null;
                lock (gate)
                {
                    if (queue.Count > 0) item = queue.Dequeue();
                    else if (Crash == null) timer = DueTimer();
                    if (item.action == null && timer == null) { Monitor.Wait(gate, 5); continue; }
                    running = true;
                }
                try
                {
                    if (timer == null) item.action();
                    else if (timer.Callback()) lock (gate) timer.Due = Now + timer.Interval;
                    else lock (gate) timers.Remove(timer);
                    if (Crash == null && SyncPages()) item.work = true;
                }
                catch (Exception ex)
                {
                    if (Crash == null) Crash = ex;
                }
                finally
                {
                    lock (gate) { running = false; if (timer != null || item.work) Activity++; }
                }
            }
        }

        // The device clock: real time plus the time skipped by "wait".
        internal static TimeSpan Now { get { lock (gate) return watch.Elapsed + skipped; } }

        internal static void SkipTo(TimeSpan time)
        {
            lock (gate) { var now = Now; if (time > now) skipped += time - now; Monitor.PulseAll(gate); }
        }

        internal static TimeSpan? NextDue()
        {
            lock (gate) return timers.Count == 0 ? (TimeSpan?)null : timers.Min(t => t.Due);
        }

        static Timer DueTimer()
        {
            var now = Now;
            return timers.Where(t => t.Due <= now).OrderBy(t => t.Due).FirstOrDefault();
        }

        static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (gate) { timers.Add(new Timer { Due = Now + interval, Interval = interval, Callback = callback }); Monitor.PulseAll(gate); }
        }

        internal static bool MainBusy { get { lock (gate) return queue.Count > 0 || running || (Crash == null && DueTimer() != null); } }

        internal static bool Busy => MainBusy || Volatile.Read(ref http) > 0 || ThreadPool.PendingWorkItemCount > 0;

        // Forgets the previous app's timers, popups, dialogs and crash before a new app starts.
        internal static void Reset()
        {
            Invoke(() =>
            {
                while (PopupNavigation.PopupStack.Count > 0) PopupNavigation.PopAsync(false);
                shown = new List<Page>();
                return 0;
            }, false);
            lock (gate) { timers.Clear(); Crash = null; Closed = false; }
            lock (Dialogs) Dialogs.Clear();
            lock (Messages) Messages.Clear();
        }

        // The page the user sees: the top popup, else the current page of the top modal page or main page.
        internal static Page Top() => PopupNavigation.PopupStack.LastOrDefault() ?? shown.LastOrDefault();

        // As the renderers do: pages that are shown are platform-enabled and get Appearing; those no longer shown
        // get Disappearing. Popups do this themselves.
        static bool SyncPages()
        {
            bool changed = false;
            for (int round = 0; round < 5; round++)
            {
                var chain = new List<Page>();
                var app = Application.Current;
                if (app?.MainPage != null)
                {
                    var modals = app.MainPage.Navigation.ModalStack;
                    AddShown(modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage, chain);
                }
                if (chain.SequenceEqual(shown)) return changed;
                changed = true;
                var old = shown;
                shown = chain;
                for (int i = old.Count - 1; i >= 0; i--) if (!chain.Contains(old[i])) old[i].SendDisappearing();
                foreach (var p in chain) { p.IsPlatformEnabled = true; p.SendAppearing(); }
            }
            return changed;
        }

        static void AddShown(Page page, List<Page> chain)
        {
            if (page == null) return;
            chain.Add(page);
            if (page is FlyoutPage f) { AddShown(f.Detail, chain); if (f.IsPresented) AddShown(f.Flyout, chain); }
            else if (page is IPageContainer<Page> c) AddShown(c.CurrentPage, chain);
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Phone.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => { d(state); return 0; }, true);
            public override SynchronizationContext CreateCopy() => this;
        }

        // Counts requests in flight through HttpClient (WebRequest and WebClient use it too).
        class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this);
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Key == "System.Net.Http.Request") Interlocked.Increment(ref http);
                else if (e.Key == "System.Net.Http.Response") Interlocked.Decrement(ref http);
            }

            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        class Info : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }

        // Animations finish at once, as with animations turned off in the phone's settings.
        class NoAnimations : Ticker
        {
            public override bool SystemEnabled => false;
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }

        // The app's own storage (the image cache): a folder in the device's data folder.
        class AppStorage : IIsolatedStorageFile
        {
            static string Full(string path) => Path.Combine(DeviceState.DataFolder, "app-storage", path);
            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));
            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));
            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));
            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTime(Full(path))));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(File.Open(Full(path), mode, access));
            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(File.Open(Full(path), mode, access, share));
        }

        class Services : IPlatformServices, ISystemResourcesProvider, IDeserializer
        {
            public bool IsInvokeRequired => !IsMainThread;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Post(action);
            public Ticker CreateTicker() => new NoAnimations();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            public string GetMD5Hash(string input) => GetHash(input);
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(new MemoryStream());
            public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();
            public void OpenUriAction(Uri uri) { lock (DeviceState.Opened) DeviceState.Opened.Add(uri.OriginalString); }
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Phone.StartTimer(interval, callback);
            public void QuitApplication() => Closed = true;
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
            public Task<IDictionary<string, object>> DeserializePropertiesAsync() => Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>());
            public Task SerializePropertiesAsync(IDictionary<string, object> properties) => Task.CompletedTask;

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    default: return 14;
                }
            }
        }
    }
}
