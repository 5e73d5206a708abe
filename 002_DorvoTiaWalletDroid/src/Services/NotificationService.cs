using Android.Gms.Auth;
using Firebase.Iid;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;

namespace DorvoTia.Wallet.Droid.Services
{
    public class NotificationService : INotificationService
    {
        private readonly ITicketApiService _ticketApiService;

        public NotificationService()
        {
            // Resolved once at construction, so ITicketApiService must be registered with
            // DependencyService first.
            _ticketApiService = DependencyService.Resolve<ITicketApiService>();
        }

        public void PushToken(int userId) { }
    }
}
