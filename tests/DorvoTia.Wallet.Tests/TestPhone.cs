using System;
using System.IO;
using System.Linq;
using System.Threading;
using DeviceStandIn;
using DorvoTia.Wallet.Services.Interfaces;
using Microsoft.AspNetCore.Builder;
using ServersStandIn;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorvoTia.Wallet.Tests
{
    /// <summary>
    /// The stand-in servers on a free port and one stand-in device running one App for the whole
    /// run (App builds its container once); each test starts from a fresh welcome screen with no
    /// stored data and the network on.
    /// </summary>
    public abstract class PhoneTest
    {
        static readonly StringWriter _output = new StringWriter();
        static readonly Lazy<(Phone, Screen)> _device = new Lazy<(Phone, Screen)>(() =>
        {
            Console.SetOut(TextWriter.Synchronized(_output));
            Server = StandInServers.Build(new[] { "--Port=0" });
            Server.StartAsync().Wait();
            Environment.SetEnvironmentVariable("DORVOTIA_ACCOUNTS_URL", Server.Urls.First());
            Environment.SetEnvironmentVariable("DORVOTIA_API_URL", Server.Urls.First());
            Preferences.FilePath = Path.Combine(Path.GetTempPath(), $"dorvotia-tests-{Guid.NewGuid()}.json");
            var phone = Phone.Start(() => new App());
            return (phone, new Screen(phone));
        });

        protected static WebApplication Server { get; private set; }
        protected Phone Phone => _device.Value.Item1;
        protected Screen Screen => _device.Value.Item2;

        protected PhoneTest()
        {
            Phone.Invoke(() =>
            {
                Preferences.Clear();
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                DependencyService.Get<ICookieService>().ClearAllCookies();
                while (Phone.App.MainPage.Navigation.ModalStack.Count > 0)
                {
                    Phone.App.MainPage.Navigation.PopModalAsync();
                }
            });
            Start();
        }

        /// <summary>
        /// A fresh welcome screen, as logout makes one.
        /// </summary>
        protected void Start()
        {
            Phone.Invoke(() => DependencyService.Resolve<INavigationService>().ClearNavigationStack());
            Phone.Settle();
            lock (_output)
            {
                _output.GetStringBuilder().Clear();
            }
            Phone.Crashes.Clear();
        }

        /// <summary>
        /// Signs in through the welcome screen and the login page's web view, as a user does.
        /// </summary>
        protected void SignIn(string name)
        {
            Screen.Tap("Start Here");
            WaitFor("Sign in as");
            Screen.Tap("Sign in as " + name);
            WaitFor("<Reload Orders>");
        }

        protected string Output
        {
            get
            {
                lock (_output)
                {
                    return _output.ToString();
                }
            }
        }

        /// <summary>
        /// Waits for the screen to show the text, and returns the screen.
        /// </summary>
        protected string WaitFor(string text, int timeoutMilliseconds = 10000)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            string screen;
            while (!(screen = Screen.Render()).Contains(text) && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(50);
            }
            Assert.Empty(Phone.Crashes);
            Assert.Contains(text, screen);
            return screen;
        }
    }
}
