/*
 * Declares pushing a notification token for a user, with or without an explicit token.
 */
namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface INotificationService
    {
        void PushToken(int userId);
        void PushToken(int userId, string token);
    }
}
