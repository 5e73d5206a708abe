namespace DorvoTia.Wallet.Services.Interfaces
{
    /// <summary>
    /// Long and short set how long the message stays on screen.
    /// </summary>
    public interface IToastService
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
