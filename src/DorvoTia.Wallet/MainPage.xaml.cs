/*
 * Drives the start screen. On login it checks for network access and the server's minimum version,
 * then builds a PKCE authorization request, stores the verifier in TempData and opens LoginPage
 * with the resulting URL. Each time the page appears it repeats the version check and sends a user
 * with a stored access token straight to the tickets page. A failed version check shows an alert
 * that can open a store listing.
 */
using System;
using System.ComponentModel;
using IdentityModel;
using IdentityModel.Client;
using DorvoTia.Wallet.Services;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DorvoTia.Wallet.Statics;
using System.Threading.Tasks;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;
using DorvoTia.Wallet.Extensions;
using DorvoTia.Wallet.Infrastructure;

namespace DorvoTia.Wallet
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        private readonly ICookieService _cookieService;
        private readonly IPropertiesService _propertiesService;
        private readonly IUserService _userService;
        private readonly IToastService _toastService;

        public MainPage()
        {
            

            _cookieService = DependencyService.Get<ICookieService>();
            // GlobalInstance returns one shared instance, so every MainPage reads the same
            // properties store that App registered.
            _propertiesService = DependencyService.Get<IPropertiesService>(DependencyFetchTarget.GlobalInstance);
            _userService = DependencyService.Resolve<IUserService>();
            _toastService = DependencyService.Resolve<IToastService>();

            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            
            mainFrame.SetBackgroundIfIOS(this);
        }

        private async void OnLoginClicked(object Sender, EventArgs e)
        {
            var internet = Connectivity.NetworkAccess;
            // Only full internet access counts; constrained or local-only access falls through to
            // the toast below.
            if(internet == NetworkAccess.Internet)
            {
                var version = await MinVersionCheckPass();
                if(version)
                {
                    var request = new RequestUrl(Constants.AuthorizeUrl);
                    // The verifier is a random 32-byte unique id. The challenge is
                    // base64url(SHA-256(UTF-8 bytes of the verifier)), which is the S256 method
                    // named in the request below.
                    var code_verifier = CryptoRandom.CreateUniqueId(32);
                    string code_challenge;
                    using (var sha256 = System.Security.Cryptography.SHA256.Create())
                    {
                        code_challenge = Base64Url.Encode(sha256.ComputeHash(System.Text.Encoding.UTF8.GetBytes(code_verifier)));
                    }
                    // Under PKCE the later code exchange must present this verifier, which the
                    // server checks against the challenge sent now.
                    TempData.LastCodeVerifier = code_verifier;
                    // The "code id_token" response type returns both a code and an id token to the
                    // redirect URL. A fresh random nonce goes with each request.
                    var authUrl = request.CreateAuthorizeUrl
                        (clientId: Constants.AuthClientId,
                        responseType: "code id_token",
                        scope: Constants.AuthScope,
                        redirectUri: Constants.AuthRedirectUrl,
                        nonce: CryptoRandom.CreateUniqueId(32),
                        codeChallenge: code_challenge,
                        codeChallengeMethod: "S256");

                    await Navigation.PushAsync(new LoginPage(authUrl));
                }
                else
                {
                    MinVersionPrompt();
                }
            }
            else
            {
                _toastService.LongAlert("There is no internet connectivity.");
                
            }
        }

        private void OnClearCookiesClicked(object Sender, EventArgs e)
        {
            _cookieService.ClearAllCookies();
        }

        private async void OnTermsClicked(object Sender, EventArgs e)
        {
            var page = new TermsPage();
            await Navigation.PushAsync(page);
        }

        protected override async void OnAppearing()
        {
            // Here the version request is awaited before connectivity is tested, the reverse of
            // the login handler's order.
            var version = await MinVersionCheckPass();
            var internet = Connectivity.NetworkAccess;
            if (internet == NetworkAccess.Internet)
            {
                if(version)
                {
                    // A non-empty stored access token is taken as an existing sign-in, so the
                    // login button is skipped.
                    if (!string.IsNullOrEmpty(_propertiesService.Get<string>(UserDataKeys.AccessToken)))
                    {
                        var ticketsPage = new TicketsPage();
                        await Navigation.PushAsync(ticketsPage);
                    }
                }
                else
                {
                    MinVersionPrompt();
                }
            }
            else
            {
                _toastService.LongAlert("There is no internet connectivity.");

            }

        }

        /// <summary>
        /// The installed version is compared as Constants.CurrentVersion: any server minimum above it
        /// fails, one equal or below passes.
        /// </summary>
        private async Task<bool> MinVersionCheckPass()
        {
            GetMinimumVersionResponse response = await _userService.GetMinVersion();
            // For example, a current version of 3 against a server minimum of 4 returns false, and
            // 4 against 4 returns true.
            if (Constants.CurrentVersion < response.MinVersion)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        private async void MinVersionPrompt()
        {
            var result = await DisplayAlert("App Version Not Supported", "Update to the latest version", "Update", "Cancel");
            // Only the Update button opens a listing, outside the app. Android gets the first link
            // and every other platform the second.
            if (result)
            {
                string url = "";
                if (Device.RuntimePlatform == Device.Android)
                {
                    url = "https://play.google.com/store/apps/details?id=com.example.wallet";
                }
                else
                {
                    url = "https://apps.apple.com/gb/app/digital-wallet/id0000000000";
                }

                if (!string.IsNullOrEmpty(url))
                {
                    await Browser.OpenAsync(url, BrowserLaunchMode.External);
                }
            }
        }
    }
}
