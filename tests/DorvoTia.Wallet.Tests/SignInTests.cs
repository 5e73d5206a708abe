/*
 * Drives sign-in against the test server's identity endpoints and checks what the user service
 * stores. Authorize sends the authorization request with a PKCE challenge and captures the
 * redirect without following it. ExchangeCodeForAccessToken then uses the verifier held in
 * TempData.LastCodeVerifier, so that value must be set before the exchange. Server configuration
 * changes are undone in finally blocks because PhoneTest shares one server across the whole run.
 */
using System.Linq;
using System.Threading;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using DorvoTia.Wallet.Infrastructure;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using IdentityModel;
using IdentityModel.Client;
using Xamarin.Forms;
using Xunit;

namespace DorvoTia.Wallet.Tests
{
    public class SignInTests : PhoneTest
    {
        /// <summary>
        /// Resolved on every access from the container the App builds, not cached in the test.
        /// </summary>
        IPropertiesService Properties => DependencyService.Resolve<IPropertiesService>();
        IUserService UserService => DependencyService.Resolve<IUserService>();

        /// <summary>
        /// Signs in at the identity server as the user, with the challenge of the verifier, and
        /// returns the redirect the app is sent to.
        /// </summary>
        static AuthorizeResponse Authorize(int userId, string verifier)
        {
            // S256 challenge: the base64url form of the SHA-256 hash of the verifier's UTF-8
            // bytes. The exchange succeeds only if the verifier sent later hashes to this same
            // value.
            var challenge = Base64Url.Encode(SHA256.HashData(Encoding.UTF8.GetBytes(verifier)));
            // The "user" parameter is appended after the standard ones to tell the server which
            // user id to sign in.
            var url = new RequestUrl(Constants.AuthorizeUrl).CreateAuthorizeUrl(Constants.AuthClientId, "code id_token", Constants.AuthScope,
                Constants.AuthRedirectUrl, nonce: "n", codeChallenge: challenge, codeChallengeMethod: "S256") + "&user=" + userId;
            // Auto-redirect is off so the Location header, the redirect to the app carrying the
            // code, can be read rather than followed. The .Result blocks the test thread until the
            // call completes.
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                return new AuthorizeResponse(client.GetAsync(url).Result.Headers.Location.OriginalString);
            }
        }

        [Fact]
        public void CodeExchangeStoresTokensAndUserOnlyWithTheRightVerifier()
        {
            // The stored verifier differs from the one whose challenge was sent, so the exchange
            // must return null and leave no token or email behind.
            TempData.LastCodeVerifier = "the-wrong-verifier-the-wrong-verifier";
            Assert.Null(UserService.ExchangeCodeForAccessToken(Authorize(1, "the-right-verifier-the-right-verifier")).Result);
            Assert.Null(Properties.Get<string>(UserDataKeys.AccessToken));
            Assert.Null(Properties.Get<string>(UserDataKeys.UserEmail));

            TempData.LastCodeVerifier = "the-right-verifier-the-right-verifier";
            var response = Authorize(1, TempData.LastCodeVerifier);
            Assert.NotNull(UserService.ExchangeCodeForAccessToken(response).Result);
            Assert.NotNull(Properties.Get<string>(UserDataKeys.AccessToken));
            Assert.NotNull(Properties.Get<string>(UserDataKeys.RefreshToken));
            Assert.Equal("alice@example.com", Properties.Get<string>(UserDataKeys.UserEmail));
            Assert.Equal("Alice Archer", Properties.Get<string>(UserDataKeys.UserName));
            // A successful exchange also stores the current user's profile, including its partner
            // site.
            Assert.Equal("fairground.example", Properties.Get<GetUserResponse>(UserDataKeys.CurrentUser).PartnerSite.Hostname);

            // A code is used once.
            Assert.Null(UserService.ExchangeCodeForAccessToken(response).Result);

            UserService.RemoveUserData();
            Assert.Null(Properties.Get<string>(UserDataKeys.AccessToken));
            Assert.Null(Properties.Get<GetUserResponse>(UserDataKeys.CurrentUser));
        }

        [Fact]
        public void AnExpiredAccessTokenIsRefreshedAndTheCallTriedAgain()
        {
            // A one-second lifetime makes the token from this exchange expire. It is set back to
            // 3600 before the API call so the refreshed token is long-lived, and the 1100 ms sleep
            // outlasts the one second.
            Server.Configuration["AccessTokenLifetime"] = "1";
            try
            {
                TempData.LastCodeVerifier = "a-verifier-for-the-refresh-test-0123";
                Assert.NotNull(UserService.ExchangeCodeForAccessToken(Authorize(2, TempData.LastCodeVerifier)).Result);
                var expired = Properties.Get<string>(UserDataKeys.AccessToken);
                var refreshToken = Properties.Get<string>(UserDataKeys.RefreshToken);
                Server.Configuration["AccessTokenLifetime"] = "3600";
                Thread.Sleep(1100);

                // GetOrders starts with the expired token. Receiving user 2's single order 2001
                // shows the call was refreshed and tried again.
                var orders = DependencyService.Resolve<ITicketApiService>().GetOrders().Result;

                Assert.Equal(2001, orders.Items.Single().OrderId);
                Assert.NotEqual(expired, Properties.Get<string>(UserDataKeys.AccessToken));
                // Refreshing replaces the refresh token as well as the access token.
                Assert.NotEqual(refreshToken, Properties.Get<string>(UserDataKeys.RefreshToken));
                // The old refresh token stops working.
                Assert.True(UserService.RefreshAccessToken(refreshToken).Result.IsError);
            }
            finally
            {
                Server.Configuration["AccessTokenLifetime"] = "3600";
            }
        }

        [Fact]
        public void AMinimumVersionAboveTheAppsAsksToUpdateAndOpensTheStore()
        {
            // Start rebuilds the welcome screen, after which the raised minimum version is
            // expected to produce the unsupported-version alert.
            Server.Configuration["MinVersion"] = "6";
            try
            {
                Start();
                WaitFor("ALERT: App Version Not Supported");
                Screen.Command("Update");
                // Output is the captured console, where the device writes what it opens.
                Assert.Contains("opens: https://play.google.com/store/apps/details?id=com.example.wallet", Output);
            }
            finally
            {
                // Restored to 1 so later tests on the shared server are not blocked by the version
                // check.
                Server.Configuration["MinVersion"] = "1";
            }
        }
    }
}
