namespace DorvoTia.Wallet.Infrastructure
{
    public static class Constants
    {
        public const string AppName = "DorvoTia Wallet";
        /// <summary>
        /// Must match the redirect URI registered for this client with the identity server.
        /// </summary>
        public const string AuthRedirectUrl = "tellaw-latigid-ees:/oauth2redirect";

        public const string AuthClientSecret = "YOUR_CLIENT_SECRET";
        public const string AuthGrantType = "authorization_code";
        public const string AuthClientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// offline_access is what yields a refresh token for RefreshAccessToken.
        /// </summary>
        public const string AuthScope = "ticketing.orders.digital_barcodes profile email offline_access openid ticketing.users.read";

        /// <summary>
        /// Compared against the minimum version from GetMinVersion.
        /// </summary>
        public const int CurrentVersion = 5;


        public const string AuthorizeUrl = "https://accounts.dorvotia.com/ticketing/connect/authorize";
        public const string AccessTokenUrl = "https://accounts.dorvotia.com/ticketing/connect/token";
        public const string UserInfoUrl = "https://accounts.dorvotia.com/ticketing/connect/userinfo";

        public const string SeeTicketingApiBaseUrl = "https://ticketing-api.dorvotia.com";
    }
}
