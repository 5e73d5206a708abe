using Android.Webkit;
using DorvoTia.Wallet.Services.Interfaces;

namespace DorvoTia.Wallet.Droid.Services
{
    public class CookieService : ICookieService
    {
        public void ClearAllCookies()
        {
            // Clears every cookie in the app's WebView cookie store at once.
            CookieManager.Instance.RemoveAllCookie();
        }
    }
}
