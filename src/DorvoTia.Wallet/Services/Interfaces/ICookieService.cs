/*
 * Declares a single call that clears stored cookies.
 */
namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface ICookieService
    {
        void ClearAllCookies();
    }
}
