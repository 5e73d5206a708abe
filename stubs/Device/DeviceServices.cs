// Stand-ins for the phone's toast and web cookie store, registered with DependencyService as the
// Android head registers its own.
using System;
using System.Net;
using DeviceStandIn;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ToastService))]
[assembly: Dependency(typeof(CookieService))]
namespace DeviceStandIn
{
    public class ToastService : IToastService
    {
        public void LongAlert(string message) => Console.WriteLine("toast: " + message);

        public void ShortAlert(string message) => Console.WriteLine("toast: " + message);
    }

    public class CookieService : ICookieService
    {
        public void ClearAllCookies() => WebBrowser.Cookies = new CookieContainer();
    }
}
