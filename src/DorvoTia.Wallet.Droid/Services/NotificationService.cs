/*
 * Sends the device's Firebase push token with a user id to the ticket API service. That service is
 * resolved from the Xamarin.Forms DependencyService in the constructor, so it must be registered
 * before this class is created.
 */
using Android.Gms.Auth;
using Firebase.Iid;
using DorvoTia.Wallet.Droid.Services;
using DorvoTia.Wallet.Models.Api.Ticketing.Requests;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(NotificationService))]
namespace DorvoTia.Wallet.Droid.Services
{
    public class NotificationService : INotificationService
    {
        private readonly ITicketApiService _ticketApiService;

        public NotificationService()
        {
            _ticketApiService = DependencyService.Resolve<ITicketApiService>();
        }

        /// <summary>
        /// Hands on the device's Firebase token, once Firebase has made one.
        /// </summary>
        public void PushToken(int userId)
        {
            var token = FirebaseInstanceId.Instance.Token;
            // A null or empty token is skipped without error and no request goes out; a caller
            // that already holds a token can pass it to the overload below.
            if (!string.IsNullOrEmpty(token))
            {
                PushToken(userId, token);
            }
        }

        public void PushToken(int userId, string token)
        {
            _ticketApiService.PushNotificationToken(new UpdateNotificationTokenRequest
            {
                UserId = userId,
                Token = token
            });
        }
    }
}
