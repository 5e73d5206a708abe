/*
 * Shows Android toast messages for shared code; the assembly Dependency attribute registers this
 * class so DependencyService resolves IToastService to it, and the two methods differ only in how
 * long the toast stays visible.
 */
using Android.Widget;
using DorvoTia.Wallet.Droid.Services;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(ToastService))]
namespace DorvoTia.Wallet.Droid.Services
{
    public class ToastService : IToastService
    {
        /// <summary>
        /// Uses the application context, so toasts need no activity reference.
        /// </summary>
        public void LongAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Long).Show();
        }

        /// <summary>
        /// Same application-context approach as LongAlert, with the shorter display length.
        /// </summary>
        public void ShortAlert(string message)
        {
            Toast.MakeText(Android.App.Application.Context, message, ToastLength.Short).Show();
        }
    }
}
