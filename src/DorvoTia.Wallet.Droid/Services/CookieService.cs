/*
 * Clears every cookie in the Android WebView cookie manager, registered with Xamarin.Forms so
 * shared code can resolve ICookieService.
 */
using Android.Webkit;
using DorvoTia.Wallet.Droid.Services;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(CookieService))]
namespace DorvoTia.Wallet.Droid.Services
{
    public class CookieService : ICookieService
    {
        public void ClearAllCookies()
        {
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
