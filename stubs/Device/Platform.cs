// Stand-in for the phone's platform: the main thread, the handlers a window and its pages get, and
// the device services (storage, app info, share, clipboard, launcher) that MAUI leaves unimplemented
// on a plain net10.0 target.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.Controls.Internals;

namespace EldeLio.Device
{
    /// <summary>
    /// The phone's main thread: a queue of work that the thread running the phone's commands drains.
    /// It is the app's dispatcher and the synchronization context its awaits come back to.
    /// </summary>
    internal sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider
    {
        private readonly BlockingCollection<Action> _queue = new();
        private readonly Action<Exception> _crash;
        private Thread? _thread;

        public MainLoop(Action<Exception> crash)
        {
            _crash = crash;
            HttpWatch.Start();
        }

        public bool IsDispatchRequired => Thread.CurrentThread != _thread;

        /// <summary>
        /// Always returns true; the work only waits in the queue until Run drains it, so nothing
        /// posted here runs between calls to Run, unlike a device's main thread, which keeps
        /// running.
        /// </summary>
        public bool Dispatch(Action action)
        {
            _queue.Add(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => _queue.Add(action));
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer(this);

        /// <summary>
        /// Returns this loop on any thread, where MAUI gives null for a thread that has no
        /// dispatcher.
        /// </summary>
        public IDispatcher? GetForCurrentThread() => this;

        public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (!IsDispatchRequired)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            _queue.Add(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        /// <summary>
        /// Hands back this same instance, unlike the base SynchronizationContext, which returns a
        /// new context, so copies still post into this loop's queue.
        /// </summary>
        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Runs the action on the main thread, then lets the app settle: no queued work and no request
        /// in flight for about half a second, at most ten seconds.
        /// </summary>
        public void Run(Action action)
        {
            _thread = Thread.CurrentThread;
            var previous = Current;
            SetSynchronizationContext(this);
            try
            {
                _queue.Add(action);
                var limit = Stopwatch.StartNew();
                var quiet = Stopwatch.StartNew();
                while (limit.Elapsed < TimeSpan.FromSeconds(10))
                {
                    if (_queue.TryTake(out var work, 20))
                    {
                        try { work(); }
                        catch (Exception ex) { _crash(ex); }
                        quiet.Restart();
                    }
                    else if (HttpWatch.InFlight > 0)
                        quiet.Restart();
                    else if (quiet.ElapsedMilliseconds >= 500)
                        break;
                }
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }

        private sealed class Timer : IDispatcherTimer
        {
            private readonly MainLoop _loop;
            private System.Threading.Timer? _timer;

            public Timer(MainLoop loop) => _loop = loop;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer != null;
            public event EventHandler? Tick;

            public void Start()
            {
                Stop();
                _timer = new System.Threading.Timer(_ => _loop.Dispatch(() =>
                {
                    if (!IsRepeating)
                        Stop();
                    Tick?.Invoke(this, EventArgs.Empty);
                }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>
    /// Counts the HTTP requests in flight, from the start of each until its answer has been read, so
    /// the phone waits for the server's answers.
    /// </summary>
    internal sealed class HttpWatch : EventListener
    {
        private static int _inFlight;
        private static HttpWatch? _watch;

        public static int InFlight => _inFlight;

        public static void Start() => _watch ??= new HttpWatch();

        protected override void OnEventSourceCreated(EventSource source)
        {
            if (source.Name == "System.Net.Http")
                EnableEvents(source, EventLevel.Informational);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref _inFlight);
            else if (e.EventName == "RequestStop")
                Interlocked.Decrement(ref _inFlight);
        }
    }

    /// <summary>
    /// What the platform's handler would be for the app, its window and its pages: it holds the MAUI
    /// context, finishes every navigation at once, as there is nothing to animate, and closes the app
    /// when asked to quit.
    /// </summary>
    internal sealed class Handler : IViewHandler
    {
        private readonly Action? _quit;

        public Handler(IMauiContext context, Action? quit = null)
        {
            MauiContext = context;
            _quit = quit;
        }

        public IMauiContext? MauiContext { get; private set; }
        public IElement? VirtualView { get; private set; }
        IView? IViewHandler.VirtualView => VirtualView as IView;
        /// <summary>
        /// The handler stands in as its own platform view; no native control sits behind it.
        /// </summary>
        public object? PlatformView => this;
        public object? ContainerView => null;
        public bool HasContainer { get; set; }

        public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
        public void SetVirtualView(IElement view) => VirtualView = view;
        /// <summary>
        /// Property changes are ignored, where a MAUI handler maps each one onto its platform view
        /// through its property mapper.
        /// </summary>
        public void UpdateValue(string property) { }
        public void DisconnectHandler() => VirtualView = null;
        /// <summary>
        /// Measuring always gives zero and arranging does nothing, where a MAUI handler measures
        /// and lays out its platform view.
        /// </summary>
        public Size GetDesiredSize(double widthConstraint, double heightConstraint) => Size.Zero;
        public void PlatformArrange(Rect frame) { }

        public void Invoke(string command, object? args)
        {
            // A navigation request is finished at once with the requested stack, with no
            // transition, and every command other than these two is ignored.
            if (command == "RequestNavigation" && args is NavigationRequest request)
                ((IStackNavigation)VirtualView!).NavigationFinished(request.NavigationStack);
            else if (command == "Terminate")
                _quit?.Invoke();
        }
    }

    /// <summary>
    /// The app's services, plus the platform's alert dialog that MAUI looks up by key.
    /// </summary>
    internal sealed class Services : IServiceProvider, IKeyedServiceProvider
    {
        private readonly IServiceProvider _app;
        private readonly Func<Page, AlertArguments, Task<bool>> _alert;

        public Services(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert)
        {
            _app = app;
            _alert = alert;
        }

        public object? GetService(Type serviceType) => _app.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey)
        {
            if (serviceKey as string == "Microsoft.Maui.Controls.DisplayAlert")
                return _alert;
            return (_app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);
        }

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey)
        {
            return GetKeyedService(serviceType, serviceKey)
                ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}.");
        }
    }

    /// <summary>
    /// The phone's storage, app info, share sheet, clipboard and launcher. Secure storage and
    /// preferences are kept in JSON files in the device folder, so a new start finds them.
    /// </summary>
    internal sealed class DeviceServices : ISecureStorage, IPreferences, IAppInfo, IFileSystem, IShare, IClipboard, ILauncher
    {
        private readonly string _folder;
        private readonly Action<string> _print;
        private readonly Dictionary<string, string> _secure;
        private readonly Dictionary<string, string> _preferences;
        private string? _clipboard;

        public DeviceServices(string folder, Action<string> print)
        {
            _folder = folder;
            _print = print;
            Directory.CreateDirectory(CacheDirectory);
            Directory.CreateDirectory(AppDataDirectory);
            _secure = Load("securestorage.json");
            _preferences = Load("preferences.json");
        }

        /// <summary>
        /// Makes these the app's device services through MAUI's internal setters.
        /// </summary>
        public void Install()
        {
            Set(typeof(SecureStorage), "SetDefault");
            Set(typeof(Preferences), "SetDefault");
            Set(typeof(AppInfo), "SetCurrent");
            Set(typeof(FileSystem), "SetCurrent");
            Set(typeof(Share), "SetDefault");
            Set(typeof(Clipboard), "SetDefault");
            Set(typeof(Launcher), "SetDefault");
        }

        private void Set(Type type, string setter)
        {
            type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, new object[] { this });
        }

        private Dictionary<string, string> Load(string file)
        {
            string path = Path.Combine(_folder, file);
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))!
                : new Dictionary<string, string>();
        }

        private void Save()
        {
            File.WriteAllText(Path.Combine(_folder, "securestorage.json"), JsonSerializer.Serialize(_secure));
            File.WriteAllText(Path.Combine(_folder, "preferences.json"), JsonSerializer.Serialize(_preferences));
        }

        // Secure storage
        public Task<string?> GetAsync(string key) => Task.FromResult(_secure.GetValueOrDefault(key));

        /// <summary>
        /// Secure storage values are written as plain JSON text into the device folder, not
        /// encrypted through the platform's key store as MAUI does.
        /// </summary>
        public Task SetAsync(string key, string value)
        {
            _secure[key] = value;
            Save();
            return Task.CompletedTask;
        }

        public bool Remove(string key)
        {
            bool removed = _secure.Remove(key);
            Save();
            return removed;
        }

        public void RemoveAll()
        {
            _secure.Clear();
            Save();
        }

        // Preferences, each kept under its shared name
        private static string Key(string key, string? sharedName) => (sharedName ?? "") + "/" + key;

        public bool ContainsKey(string key, string? sharedName = null) => _preferences.ContainsKey(Key(key, sharedName));

        public void Remove(string key, string? sharedName = null)
        {
            _preferences.Remove(Key(key, sharedName));
            Save();
        }

        public void Clear(string? sharedName = null)
        {
            foreach (string key in _preferences.Keys.Where(k => k.StartsWith((sharedName ?? "") + "/")).ToList())
                _preferences.Remove(key);
            Save();
        }

        /// <summary>
        /// Values of any type are stored as JSON text, where MAUI's preferences accept only a fixed
        /// set of primitive types, strings and dates and throw for other types.
        /// </summary>
        public void Set<T>(string key, T value, string? sharedName = null)
        {
            _preferences[Key(key, sharedName)] = JsonSerializer.Serialize(value);
            Save();
        }

        public T Get<T>(string key, T defaultValue, string? sharedName = null)
        {
            return _preferences.TryGetValue(Key(key, sharedName), out var value) ? JsonSerializer.Deserialize<T>(value)! : defaultValue;
        }

        // App info: the app's own <Version>
        public string PackageName => "com.eldelio.app";
        public string Name => "EldeLio";
        public string VersionString => typeof(EldeLio.App).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()!.InformationalVersion.Split('+')[0];
        public Version Version => Version.Parse(VersionString);
        /// <summary>
        /// The build string is fixed, as are the theme, packaging model and layout direction below,
        /// rather than read from the device, and ShowSettingsUI opens nothing.
        /// </summary>
        public string BuildString => "1";
        public void ShowSettingsUI() { }
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

        // File system
        public string CacheDirectory => Path.Combine(_folder, "cache");
        public string AppDataDirectory => Path.Combine(_folder, "data");
        /// <summary>
        /// No app package files exist here: opening one throws as soon as it is called, before any
        /// task is returned, and the existence check below always answers false.
        /// </summary>
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);

        // Share sheet
        public Task RequestAsync(ShareTextRequest request)
        {
            // Prints what would be shared instead of showing a share sheet; the file variants read
            // each file's length, so a path to a missing file throws FileNotFoundException.
            _print("SHARE: " + (request.Text ?? request.Uri));
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request)
        {
            _print($"SHARE: file {request.File!.FullPath} ({new FileInfo(request.File.FullPath).Length} bytes)");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            foreach (var file in request.Files!)
                _print($"SHARE: file {file.FullPath} ({new FileInfo(file.FullPath).Length} bytes)");
            return Task.CompletedTask;
        }

        // Clipboard
        public bool HasText => _clipboard != null;
        public event EventHandler<EventArgs>? ClipboardContentChanged;
        /// <summary>
        /// The clipboard is a field of this object, not the system clipboard, so its text is lost
        /// when the process ends.
        /// </summary>
        public Task<string?> GetTextAsync() => Task.FromResult(_clipboard);

        public Task SetTextAsync(string? text)
        {
            _clipboard = text;
            _print("CLIPBOARD: " + text);
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        // Launcher
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        /// <summary>
        /// Only prints the address and reports success, and CanOpenAsync above claims that every
        /// URI can be opened, where MAUI asks the platform for an app to handle it.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri)
        {
            _print("OPEN: " + uri.AbsoluteUri);
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request)
        {
            _print("OPEN: " + request.File!.FullPath);
            return Task.FromResult(true);
        }

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }
}
