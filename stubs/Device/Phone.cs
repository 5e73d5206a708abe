// Stand-in for an Android phone's Xamarin.Forms platform: one UI thread with its synchronization
// context, timers, an animation ticker, system resources, pages told when they appear and disappear,
// Device.OpenUri printed as "opens: URL", and no HTTP while the network is off.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    public class Phone : SynchronizationContext, IPlatformServices
    {
        readonly BlockingCollection<(Action action, bool work)> _queue = new BlockingCollection<(Action, bool)>();
        readonly Thread _thread;
        int _pendingWork;
        int _httpInFlight;
        DateTime _lastWork = DateTime.UtcNow;
        Page _shown;

        public Application App { get; private set; }

        /// <summary>
        /// What the app threw on the UI thread, where a phone would have closed it.
        /// </summary>
        public List<Exception> Crashes { get; } = new List<Exception>();

        Phone()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch(this));
            _thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            _thread.Start();
        }

        /// <summary>
        /// Starts the UI thread, sets Xamarin.Forms up on this platform and creates the app on it.
        /// </summary>
        public static Phone Start(Func<Application> createApp)
        {
            var phone = new Phone();
            phone.Invoke(() =>
            {
                Device.PlatformServices = phone;
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResources>();
                phone.App = createApp();
            });
            phone.Settle();
            return phone;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (action, work) in _queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Crashes.Add(exception);
                    Console.WriteLine("app crashed: " + exception);
                }
                finally
                {
                    if (work)
                    {
                        _lastWork = DateTime.UtcNow;
                        Interlocked.Decrement(ref _pendingWork);
                    }
                }

                if (work && App != null)
                {
                    ShowTopPage();
                }
            }
        }

        void Enqueue(Action action, bool work = true)
        {
            if (work)
            {
                Interlocked.Increment(ref _pendingWork);
            }
            _queue.Add((action, work));
        }

        public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

        public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

        public T Invoke<T>(Func<T> func)
        {
            if (Thread.CurrentThread == _thread)
            {
                return func();
            }

            var result = new TaskCompletionSource<T>();
            Enqueue(() =>
            {
                try
                {
                    result.SetResult(func());
                }
                catch (Exception exception)
                {
                    result.SetException(exception);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return true; });

        /// <summary>
        /// Waits until the UI thread has had no work and no request has been open for a moment.
        /// </summary>
        public void Settle(int quietMilliseconds = 150, int timeoutMilliseconds = 15000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < deadline
                && (_pendingWork > 0 || _httpInFlight > 0 || DateTime.UtcNow - _lastWork < TimeSpan.FromMilliseconds(quietMilliseconds)))
            {
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// The page on top: the last modal, else the navigation page's current page.
        /// </summary>
        public Page TopPage
        {
            get
            {
                var main = App.MainPage;
                var modal = main?.Navigation.ModalStack.LastOrDefault();
                return modal ?? (main as NavigationPage)?.CurrentPage ?? main;
            }
        }

        /// <summary>
        /// As a phone's platform does: the page that is uncovered appears, the one it covers or
        /// replaces disappears.
        /// </summary>
        void ShowTopPage()
        {
            var top = TopPage;
            if (top == _shown)
            {
                return;
            }

            var hidden = _shown;
            _shown = top;
            hidden?.SendDisappearing();
            if (top != null)
            {
                App.MainPage.IsPlatformEnabled = true;
                top.IsPlatformEnabled = true;
                top.SendAppearing();
            }
        }

        public bool IsInvokeRequired => Thread.CurrentThread != _thread;

        /// <summary>
        /// Always Light in this stub; on Android, Xamarin.Forms reports Dark when the system's
        /// night mode is on.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => Enqueue(action);

        public Ticker CreateTicker() => new PhoneTicker(this);

        /// <summary>
        /// Only these four assemblies are scanned for attributes such as Dependency in this stub;
        /// Android offers every assembly loaded in the app domain.
        /// </summary>
        public Assembly[] GetAssemblies() => new[]
        {
            typeof(Device).Assembly, typeof(Xamarin.Forms.Xaml.Extensions).Assembly, typeof(DorvoTia.Wallet.App).Assembly, typeof(Phone).Assembly
        };

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
            }
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 12;
                case NamedSize.Large: return 22;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
            {
                var response = await client.GetAsync(uri, cancellationToken);
                return await response.Content.ReadAsStreamAsync();
            }
        }

        /// <summary>
        /// Throws in this stub, whereas Android returns the app's isolated storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The stand-in device has no isolated storage.");

        /// <summary>
        /// Prints the address in this stub; Android starts an activity to view the URI.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("opens: " + uri.AbsoluteUri);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                if (!callback())
                {
                    timer.Dispose();
                }
            }, false), null, interval, interval);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>
        /// Every view measures 100 by 20 here, whatever its content or constraints; Android
        /// measures the native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 20));

        class PhoneTicker : Ticker
        {
            readonly Phone _phone;
            readonly Stopwatch _clock = Stopwatch.StartNew();
            Timer _timer;

            public PhoneTicker(Phone phone) => _phone = phone;

            protected override void EnableTimer() =>
                _timer = new Timer(_ => _phone.Enqueue(() => SendSignals((int)_clock.ElapsedMilliseconds), false), null, 0, 16);

            protected override void DisableTimer() => _timer?.Dispose();
        }

        class SystemResources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        /// <summary>
        /// Counts the app's open HTTP requests, so the screen is read only once they are answered,
        /// and fails them while the network is off.
        /// </summary>
        class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
        {
            readonly Phone _phone;

            public HttpWatch(Phone phone) => _phone = phone;

            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                {
                    listener.Subscribe(this, name => true);
                }
            }

            public void OnNext(KeyValuePair<string, object> value)
            {
                if (value.Key == "System.Net.Http.HttpRequestOut.Start")
                {
                    if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                    {
                        throw new HttpRequestException("The device's network is off.");
                    }
                    Interlocked.Increment(ref _phone._httpInFlight);
                }
                else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
                {
                    // The app's continuation comes after the response; the quiet time starts here.
                    _phone._lastWork = DateTime.UtcNow;
                    Interlocked.Decrement(ref _phone._httpInFlight);
                }
            }

            public void OnCompleted() { }

            public void OnError(Exception error) { }
        }
    }
}
