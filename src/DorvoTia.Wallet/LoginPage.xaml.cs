/*
 * Runs the sign-in step in a web view that loads the authorize URL it is given. When navigation
 * reaches the app's redirect URL, the page hides the web view and parses that URL into an
 * authorize response. The user service then exchanges the code for tokens. On success the page
 * pushes the tickets page; on failure it clears stored user data and pushes a fresh main page with
 * a toast. Back and forward buttons walk the web view's history first.
 */
using System;
using IdentityModel.Client;
using Newtonsoft.Json;
using DorvoTia.Wallet.Models.Api.Authentication;
using DorvoTia.Wallet.Services;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Net.Http;
using System.ComponentModel;
using DorvoTia.Wallet.Statics;
using DorvoTia.Wallet.Infrastructure;

namespace DorvoTia.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private readonly IUserService _userService;
        private readonly IToastService _toastService;


        public string InitialUrl { get; set; }
        /// <summary>
        /// The URL is kept in InitialUrl so RefreshPage can restart the sign-in flow from the
        /// beginning.
        /// </summary>
        public LoginPage(string authUrl)
        {
            InitializeComponent();
            VersionTracking.Track();
            InitialUrl = authUrl;
            _userService = DependencyService.Resolve<IUserService>();
            _toastService = DependencyService.Resolve<IToastService>();
            NavigationPage.SetHasNavigationBar(this, false);
            loginView.Source = authUrl;
            // PropertyChanged fires for every bindable property, so SourceChanged filters on the
            // Source name.
            loginView.PropertyChanged += SourceChanged;

            // iOS also gets a Navigating handler, while the Source property watcher serves every
            // platform; the handler cancels the redirect, so the watcher never sees it as well.
            if(Device.RuntimePlatform == Device.iOS)
            {
                loginView.Navigating += LoginView_Navigating;
            }
        }

        private void LoginView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            
                 // This is a prefix match, so the redirect URL followed by its query or fragment
                 // carrying the code still matches.
                 if(e.Url.StartsWith(Constants.AuthRedirectUrl))
                 {
                    var webView = sender as WebView;
                    webView.IsVisible = false;
                    // Cancelling keeps the web view from loading the redirect address itself; only
                    // the URL string is needed.
                    e.Cancel = true;
                     AuthorizeResponse response = new AuthorizeResponse(e.Url);
                     RequestToken(response);
                 }
                
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
           if (e.PropertyName == "Source")
           {

                var controller = sender as WebView;
                var uri = (controller.Source as UrlWebViewSource).Url;
                if (uri.StartsWith(Constants.AuthRedirectUrl))
                 {
                    var webView = sender as WebView;
                    webView.IsVisible = false;
                     AuthorizeResponse response = new AuthorizeResponse(uri);
                     RequestToken(response);
                 }
           }

        }
        async void RequestToken(AuthorizeResponse response)
        {
            // A null result is the failure signal. Pushing a new MainPage, rather than popping,
            // leaves this page below it on the navigation stack.
            var exchangeResult = await _userService.ExchangeCodeForAccessToken(response);
            if(exchangeResult == null)
            {
                _userService.RemoveUserData();
                var page = new MainPage();
                _toastService.LongAlert("There was an authentication error. Please try logging in again.");
                await Navigation.PushAsync(page);
            }
            else
            {
                var ticketsPage = new TicketsPage();
                await Navigation.PushAsync(ticketsPage);
            }
        }


        private void RefreshPage(object sender, EventArgs e)
        {
            // Assigning the string creates a new URL source, so SourceChanged runs again. It
            // ignores the reload because the sign-in URL does not start with the redirect URL.
            this.loginView.Source = this.InitialUrl;
        }


        async void OnBackButtonClicked(object sender, EventArgs e)
        {
            // Moves back through the web pages while there is history; with none left, it leaves
            // the page.
            if (loginView.CanGoBack)
            {
                loginView.GoBack();
            }
            else
            {
                await Navigation.PopAsync();
            }
        }

        void OnForwardButtonClicked(object sender, EventArgs e)
        {
            if (loginView.CanGoForward)
            {
                loginView.GoForward();
            }
        }
    }
}
