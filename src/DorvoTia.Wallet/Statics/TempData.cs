/*
 * Holds a static value any code can set and read, kept only in memory.
 */
namespace DorvoTia.Wallet.Statics
{
    public static class TempData
    {
        public static string LastCodeVerifier;
    }
}
