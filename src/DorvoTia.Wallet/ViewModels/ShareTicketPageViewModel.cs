/*
 * Backs the modal page that shares one ticket, named by BarcodeId, from the order in Item with
 * another user found by email. ShareTicketCommand reads the current user from stored properties
 * and looks the email up through the ticket API. It accepts only an account whose partner site, or
 * whose parent group's partner site, matches the user's. It then calls the share API and, on
 * success, shows a toast and closes the modal through the navigation service. Display properties
 * derive name, date, time and venue from Item's first order item on every read, and only
 * ShareTicketError raises a change notification.
 */
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Models.Api.Ticketing.Responses;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorvoTia.Wallet.ViewModels
{
    public class ShareTicketPageViewModel : INotifyPropertyChanged
    {

        private ITicketApiService _ticketApiService;
        private IToastService _toastService;
        private INavigationService _navigationService;
        private IPropertiesService _propertiesService;

        private string _shareTicketError;

        public ShareTicketPageViewModel()
        {
            ShareTicketCommand = new Command(ShareTicket);
            CloseShareCommand = new Command(CloseShare);
            VenueSelectCommand = new Command<string>(VenueSelect);
            _ticketApiService = DependencyService.Resolve<ITicketApiService>();
            _toastService = DependencyService.Get<IToastService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            _propertiesService = DependencyService.Resolve<IPropertiesService>();
        }

        /// <summary>
        /// Barcode of the one ticket to share; it is sent as the only entry of the barcode list.
        /// </summary>
        public string BarcodeId { get; set; }
        /// <summary>
        /// Supplies the order id for the share call and every display property below, which follow
        /// its first order item's performance.
        /// </summary>
        public Item Item { get; set; }

        public string Name => Item?.OrderItems?.FirstOrDefault().Price.Performance.Name;
        public string OrderReference => $"Ref: {Convert.ToString(Item?.OrderId)}";
        /// <summary>
        /// Prefers the performance's text date; when that is null, DoorsOpen is formatted as a
        /// two-digit day, a short month name and a four-digit year.
        /// </summary>
        public string Date => Item?.OrderItems.FirstOrDefault().Price.Performance.TextDate ?? Item?.OrderItems.FirstOrDefault().Price.Performance.DoorsOpen.ToString("dd MMM yyyy");
        /// <summary>
        /// HH:mm is the 24-hour clock, so doors at half past seven in the evening read as Starts at
        /// 19:30.
        /// </summary>
        public string Time => $"Starts at {Convert.ToString(Item?.OrderItems?.FirstOrDefault().Price?.Performance?.DoorsOpen.ToString("HH:mm"))}";
        public string VenueNameTown => string.Format(Item.Venue.Name + ", " + Item.Venue.Address.Town);
        /// <summary>
        /// Read from stored properties on every access; it is null when no user is stored or the
        /// user has no partner site, and concatenation then leaves a blank in
        /// SharePartnerSiteMessage.
        /// </summary>
        public string PartnerSite => _propertiesService.Get<GetUserResponse>(UserDataKeys.CurrentUser)?.PartnerSite?.Hostname;
        public string SharePartnerSiteMessage => "They must have a user account on " + PartnerSite + " to receive the ticket.";
        public string ShareToEmail { get; set; }
        public ICommand ShareTicketCommand { get; private set; }
        public ICommand CloseShareCommand { get; private set; }
        public ICommand VenueSelectCommand { get; private set; }
        public string ShareTicketError
        {
            get { return _shareTicketError; }
            set
            {
                _shareTicketError = value; OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the address in Apple Maps on iOS and Google Maps on Android; escaping keeps the
        /// query intact, so A &amp; B becomes A%20%26%20B.
        /// </summary>
        private void VenueSelect(string address)
        {
            var reference = string.Empty;

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    reference = string.Format("http://maps.apple.com/maps?q={0}", Uri.EscapeDataString(address));
                    break;
                case Device.Android:
                    reference = string.Format("http://maps.google.com/maps?q={0}", Uri.EscapeDataString(address));
                    break;
            }

            Device.OpenUri(new Uri(reference));
        }

        /// <summary>
        /// Nothing happens on an empty email. A failed lookup sets ShareTicketError, while a failed
        /// share call, or no network, shows no message at all.
        /// </summary>
        private async void ShareTicket()
        {
            try
            {
                if (!string.IsNullOrEmpty(ShareToEmail))
                {
                    var currentUser = _propertiesService.Get<GetUserResponse>(UserDataKeys.CurrentUser);

                    // Looks the email up; the result holds a list of accounts, and only the one
                    // picked by the filter below is used.
                    var targetResult = await _ticketApiService.GetUser(ShareToEmail);
                    // A target account matches if either its own partner site or its parent group's
                    // partner site has the same name as the current user's site, compared without
                    // regard to case; with no site of the user's own, none matches.
                    var sameUser = targetResult?.Items.FirstOrDefault(a => currentUser?.PartnerSite != null && (string.Equals(a.PartnerSite?.Name, currentUser.PartnerSite.Name, StringComparison.InvariantCultureIgnoreCase) || string.Equals(a.ParentGroupPartnerSite?.Name, currentUser.PartnerSite.Name, StringComparison.InvariantCultureIgnoreCase)));
                    if (sameUser != null && currentUser != null)
                    {
                        // Shares only BarcodeId from this order with the matched account, passing
                        // both ids as int.
                        var shared = await _ticketApiService.ShareTickets(Convert.ToInt32(Item.OrderId), new List<string> { BarcodeId }, Convert.ToInt32(sameUser.Id));
                        if (shared)
                        {
                            _toastService.LongAlert("You successfully shared your tickets with " + sameUser.Email);
                            new TicketDetailPage(new TicketDetailPageViewModel(Item) { TicketsShared = true });
                            // The modal closes only after a confirmed share; a false result leaves
                            // it open for another try.
                            _navigationService.CloseModal();
                        }
                    }
                    else
                    {
                        ShareTicketError = "Unable to share your tickets with " + ShareToEmail + ". Please ensure they have a user account on " + currentUser?.PartnerSite?.Hostname;
                    }
                }
            }
            catch (WebException)
            {
                // Offline or refused: the modal stays open with no message.
            }
        }

        /// <summary>
        /// Pops the modal on the main thread, where Xamarin.Forms navigation has to run; the pop is
        /// not awaited.
        /// </summary>
        private async void CloseShare()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Application.Current.MainPage.Navigation.PopModalAsync();
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name, so the ShareTicketError setter
        /// raises a change for ShareTicketError.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
