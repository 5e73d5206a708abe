/*
 * Shows the user's ticket orders in a list and decides, for each tapped item, whether to open it.
 * Unlocked items open straight away. Locked items that can be unlocked either open directly or
 * first go through an SMS access-code exchange with the ticket API. Items that cannot be unlocked
 * show their locked message instead. Every route into a ticket goes through NavigateToTicket, and
 * the order list is refreshed on appearing when a view model is bound and internet is available.
 */
using System;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

using DorvoTia.Wallet.Statics;
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.ViewModels;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Extensions;
using DorvoTia.Wallet.Models.Api.Ticketing.Requests;

namespace DorvoTia.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketsPage : ContentPage
    {
        //Fields
        IPropertiesService _propertiesService;
        IToastService _toastService;
        ITicketApiService _ticketApiService;

        //Methods
        public TicketsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Services come from the Xamarin.Forms DependencyService, so their implementations
            // must be registered before this page is constructed.
            _propertiesService = DependencyService.Resolve<IPropertiesService>();
            _toastService = DependencyService.Resolve<IToastService>();
            _ticketApiService = DependencyService.Resolve<ITicketApiService>();

            ticketList.SeparatorColor = Color.White;
            mainFrame.SetBackgroundIfIOS(this);

            // All unlock logic runs in this tap handler. It is async so prompts and API calls are
            // awaited without blocking the UI thread.
            ticketList.ItemTapped += async (object sender, ItemTappedEventArgs e) =>
            {
                var item = (Item)e.Item;
                if(item != null)
                {
                    //If the item is not locked, navigate to the ticket
                    if (!item.IsLocked)
                    {
                        NavigateToTicket(item,sender);
                    }
                    else
                    {
                        //If the ticket is locked, but can be unlocked:
                        if (item.CanBeUnlocked)
                        {
                            // A fresh access code is requested from the API on every tap, before
                            // the prompt is shown.
                            if (item.RequiresAccessCode)
                            {
                                // A WebException from either API call ends the attempt silently,
                                // and other exceptions are not caught here.
                                try
                                {
                                    //Building Access Code requestion models
                                    AccessCodeRequest accessCodeRequest = new AccessCodeRequest()
                                    {
                                        OrderId = (int)item.OrderId
                                    };
                                
                                    //Making API call:
                                    await _ticketApiService.GenerateAccessCode(accessCodeRequest);
                                    // The prompt uses a numeric keyboard, and a maxLength of -1
                                    // leaves the input length unlimited.
                                    string response = await DisplayPromptAsync("Enter Access Code","Please enter the access code you have been sent via SMS.","OK","Cancel",null,-1, Keyboard.Numeric);
                                    // Cancelling, or confirming an empty entry, leaves the item
                                    // locked with no message.
                                    if(!string.IsNullOrEmpty(response))
                                    {
                                        var validateAccessCode = new AccessCodeRequest()
                                        {
                                            OrderId = (int)item.OrderId,
                                            AccessCode = response
                                        };
                                        // Only a true result from validation opens the ticket. Any
                                        // other result shows the incorrect-code alert, and the
                                        // user must tap again to retry.
                                        if(await _ticketApiService.ValidAccessCode(validateAccessCode))
                                        {
                                            NavigateToTicket(item, sender);
                                        }
                                        else
                                        {
                                            await DisplayAlert("Incorrect Code","The code you entered is incorrect. Please try again.", "Dismiss");
                                        }
                                    }
                                }
                                catch (WebException)
                                {
                                    // Offline or refused: the order stays locked.
                                }
                            }
                            else
                            {
                                NavigateToTicket(item,sender);
                            }
                        }
                        else
                        {
                            // Items that cannot be unlocked get their own LockedMessage as the
                            // alert text.
                            await DisplayAlert("Tickets Locked", item.LockedMessage,"Dismiss");
                        }
                    }
                }
            };
        }
        protected override async void OnAppearing()
        {
            // The cast expects the binding context to be a TicketsPageViewModel or null. With no
            // view model there is nothing to refresh.
            TicketsPageViewModel viewModel = (TicketsPageViewModel)BindingContext;
            if(viewModel == null)
                return;

            // When offline, the list keeps its current items rather than attempting a refresh.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                viewModel.RefreshOrderList();
            }
        }

        /// <summary>
        /// The sender is the ListView from the tap handler. Clearing its SelectedItem removes the
        /// row highlight and lets the same row be tapped again later.
        /// </summary>
        private async void NavigateToTicket(Item item, object sender)
        {
            var ticketPage = new TicketDetailPage(new TicketDetailPageViewModel(item));
            // The item is stored under UserDataKeys.SelectedItem before the push, so the value is
            // in place when the detail page appears.
            _propertiesService.Store(item, UserDataKeys.SelectedItem);
            ((ListView)sender).SelectedItem = null;
            await Navigation.PushAsync(ticketPage);
        }
    }
}
