/*
 * Holds the app name and the OAuth settings used for sign-in, plus base URLs that environment
 * variables can override, falling back to built-in defaults when unset.
 */
using System;

namespace DorvoTia.Wallet.Infrastructure
{
    public static class Constants
    {
        public const string AppName = "DorvoTia Wallet";
        public const string AuthRedirectUrl = "tellaw-latigid-ees:/oauth2redirect";

        public const string AuthClientSecret = "YOUR_CLIENT_SECRET";
        /// <summary>
        /// Authorization-code grant; AuthScope includes offline_access, which in OpenID Connect
        /// requests a refresh token.
        /// </summary>
        public const string AuthGrantType = "authorization_code";
        public const string AuthClientId = "YOUR_CLIENT_ID";
        public const string AuthScope = "ticketing.orders.digital_barcodes profile email offline_access openid ticketing.users.read";

        public const int CurrentVersion = 5;


        /// <summary>
        /// DORVOTIA_ACCOUNTS_URL and DORVOTIA_API_URL point the app at other servers.
        /// </summary>
        public static readonly string AccountsBaseUrl = Environment.GetEnvironmentVariable("DORVOTIA_ACCOUNTS_URL") ?? "https://accounts.dorvotia.com";
        /// <summary>
        /// Read once at type initialisation; these depend on AccountsBaseUrl being declared above
        /// them, as static fields initialise in textual order.
        /// </summary>
        public static readonly string AuthorizeUrl = AccountsBaseUrl + "/ticketing/connect/authorize";
        public static readonly string AccessTokenUrl = AccountsBaseUrl + "/ticketing/connect/token";
        public static readonly string UserInfoUrl = AccountsBaseUrl + "/ticketing/connect/userinfo";

        public static readonly string SeeTicketingApiBaseUrl = Environment.GetEnvironmentVariable("DORVOTIA_API_URL") ?? "https://ticketing-api.dorvotia.com";
    }
}
