/*
 * Backs the detail page for one order: every ticket of every order item in Item becomes a
 * TicketViewModel in Tickets, numbered across the whole order, and TicketIndex pages through them.
 * The constructor sets Item and builds the list. RevokeTicketCommand revokes a share through the
 * ticket API, replaces Item with a freshly fetched copy and rebuilds the same collection in place.
 * ShareTicketCommand opens ShareTicketPage as a modal for one barcode, and VenueSelectCommand
 * opens the platform's maps app. Text properties are derived from Item on every read; only
 * TicketIndex and the Tickets setter raise change notifications.
 */
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace DorvoTia.Wallet.ViewModels
{
    public class TicketDetailPageViewModel : INotifyPropertyChanged
    {

        private INavigationService _navigationService;
        private ITicketApiService _ticketApiService;
        private IToastService _toastService;

        /// <summary>
        /// Zero-based position in _tickets of the ticket on show; NextTicket and PreviousTicket
        /// only move it within 0 to Count minus one.
        /// </summary>
        private int _ticketIndex;
        /// <summary>
        /// Filled and cleared in place by BuildViewModelsForTickets rather than replaced, so a
        /// bound view sees each Clear and Add as a collection change.
        /// </summary>
        private ObservableCollection<TicketViewModel> _tickets;

        public TicketDetailPageViewModel(Item item)
        {
            _navigationService = DependencyService.Resolve<INavigationService>();
            _ticketApiService = DependencyService.Resolve<ITicketApiService>();
            _toastService = DependencyService.Get<IToastService>();

            _tickets = new ObservableCollection<TicketViewModel>();

            ShareTicketCommand = new Command<string>(ShareTicket);
            RevokeTicketCommand = new Command<string>(RevokeTicket);
            NextTicketCommand = new Command(NextTicket);
            PreviousTicketCommand = new Command(PreviousTicket);
            VenueSelectCommand = new Command<string>(VenueSelect);

            Item = item;

            // Runs after Item is set because it reads the order items from Item.
            BuildViewModelsForTickets();
        }

        public Item Item { get; set; }

        /// <summary>
        /// Flattens tickets in order item order, the same order in which BuildViewModelsForTickets
        /// numbers them.
        /// </summary>
        public List<Ticket> OriginalTickets => Item?.OrderItems?.SelectMany(i => i.Tickets).ToList();

        public ICommand ShareTicketCommand { get; private set; }

        public ICommand RevokeTicketCommand { get; private set; }

        public ICommand NextTicketCommand { get; private set; }

        public ICommand PreviousTicketCommand { get; private set; }

        public ICommand VenueSelectCommand { get; private set; }

        public int TicketIndex
        {
            get { return _ticketIndex; }
            // Both button flags depend on the index, so each change raises them along with
            // TicketIndex.
            set
            {
                _ticketIndex = value;
                OnPropertyChanged("TicketIndex");
                OnPropertyChanged("ShowNextButton");
                OnPropertyChanged("ShowPreviousButton");
            }
        }

        public bool ShowNextButton
        {
            // With three tickets this is true at indexes 0 and 1 and false at 2; with none, Count
            // minus one is -1, so it is false.
            get { return _ticketIndex < _tickets.Count - 1; }
        }

        public bool ShowPreviousButton
        {
            get { return _ticketIndex > 0; }
        }

        public ObservableCollection<TicketViewModel> Tickets
        {
            get { return _tickets; }
            set
            {
                _tickets = value;
                OnPropertyChanged("Tickets");
            }
        }

        public string CustomerName => "Lead Booker: " + Item.Customer.Forename + " " + Item.Customer.Surname;
        public string Name => Item?.OrderItems?.FirstOrDefault().Price.Performance.Name;
        public string AgeRestrictionText => Item?.OrderItems?.FirstOrDefault().Price.Performance.AgeRestrictionText;
        public string OrderReference => $"Order Reference: {Convert.ToString(Item?.OrderId)}";
        public string Date => Item?.OrderItems.FirstOrDefault().Price.Performance.TextDate ?? Item?.OrderItems.FirstOrDefault().Price.Performance.DoorsOpen.ToString("dd MMM yyyy");
        public string Time => $"Starts at {Convert.ToString(Item?.OrderItems?.FirstOrDefault().Price?.Performance?.DoorsOpen.ToString("HH:mm"))}";
        public string VenueNameTown => string.Format(Item.Venue.Name + ", " + Item.Venue.Address.Town);
        public bool TicketsShared { get; set; }
        /// <summary>
        /// Hides the age restriction when the text is null or empty.
        /// </summary>
        public bool ShowAgeRestriction => !string.IsNullOrEmpty(AgeRestrictionText);


        private void ShareTicket(string barcodeId)
        {
            // Launch share modal
            var shareTicketPage = new ShareTicketPage(new ShareTicketPageViewModel { BarcodeId = barcodeId });
            _navigationService.NavigateModal(shareTicketPage);
        }

        /// <summary>
        /// Revokes the share of one ticket, then reloads the order so the list shows its new
        /// sharing state.
        /// </summary>
        private async void RevokeTicket(string barcodeId)
        {
            try
            {
                // OrderId is cast to int for the revoke call; only a true result goes on to
                // reload.
                if (await _ticketApiService.RevokeShareTickets((int)Item.OrderId, new List<string> { barcodeId }))
                {
                    // If the refresh gives no list or one without this order, Item becomes null and the
                    // rebuild yields no tickets.
                    var item = (await _ticketApiService.RefreshOrders())?.FirstOrDefault(x => x.OrderId == Item.OrderId);
                    // Item is replaced before the rebuild because BuildViewModelsForTickets reads
                    // it.
                    Item = item;
                    BuildViewModelsForTickets();
                    _toastService.LongAlert("You successfully revoked the ticket.");
                }
            }
            catch (WebException)
            {
                // Offline or refused: the tickets stay as shown, with no toast.
            }
        }

        private void NextTicket()
        {
            // The guard keeps the index from moving past the last ticket; at the end the command
            // does nothing.
            if (TicketIndex < _tickets.Count - 1)
            {
                TicketIndex = TicketIndex + 1;
            }
        }

        private void PreviousTicket()
        {
            if (TicketIndex > 0)
            {
                TicketIndex = TicketIndex - 1;
            }
        }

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
        /// Numbers every ticket of the order in one sequence across all order items, so two order
        /// items with 2 and 1 tickets give 1/3, 2/3 and 3/3.
        /// </summary>
        private void BuildViewModelsForTickets()
        {
            _tickets.Clear();

            int ticketNumber = 0;
            // Counts all tickets up front for the total shown on each ticket; it is 0 when Item or
            // its order items are null.
            var totalTickets = Item?.OrderItems?.SelectMany(i => i.Tickets).Count() ?? 0;

            // A null Count makes the comparison false, so with no Item or no order items the loop
            // does not run and the list stays empty.
            for (int i = 0; i < Item?.OrderItems?.Count; i++)
            {
                var orderItem = Item?.OrderItems?[i];

                for (int t = 0; t < orderItem.Tickets.Count; t++)
                {
                    var ticket = orderItem.Tickets[t];

                    // Seat fields start empty and are filled below only as far as the seat, row
                    // and block chain goes; Revocable is null when the ticket is not shared to
                    // anyone.
                    var viewModel = new TicketViewModel
                    {
                        BarcodeId = ticket.Barcode.Id,
                        Barcode = ticket.Barcode.BarcodeBarcode,
                        HasSeats = ticket.Seat != null,
                        TicketDescription = orderItem.Price.Name,
                        SeatBlock = "",
                        SeatRow = "",
                        SeatNumber = "",
                        NumberOfTickets = totalTickets,
                        TicketNumber = ticketNumber + 1,
                        TicketNumberDisplay = $"{ticketNumber + 1}/{totalTickets}",
                        HasBeenShared = ticket.SharedToUser != null,
                        SharedWith = ticket.SharedToUser?.EmailAddress,
                        SharedFrom = ticket.SharedFromUser?.EmailAddress,
                        AllowDigitalTicketSharing = orderItem.Price.Performance.AllowDigitalTicketSharing,
                        IsResale = ticket.SharedFromUser?.State == "Resold",
                        Revocable = ticket.SharedToUser?.Revocable
                    };

                    if (ticket.SharedToUser != null)
                    {
                        viewModel.State = ticket.SharedToUser.State;
                    }

                    // Set after the shared-to state, so a ticket with both users takes the
                    // shared-from state.
                    if (ticket.SharedFromUser != null)
                    {
                        viewModel.State = ticket.SharedFromUser.State;
                    }

                    if (ticket.Seat != null)
                    {
                        viewModel.SeatNumber = ticket.Seat.Name;
                        if (ticket.Seat.Row != null)
                        {
                            viewModel.SeatRow = ticket.Seat.Row.Name;

                            if (ticket.Seat.Row.Block != null)
                            {
                                viewModel.SeatBlock = ticket.Seat.Row.Block.Name;
                            }
                        }
                    }

                    _tickets.Add(viewModel);

                    // Counted after the add, so TicketNumber is one-based.
                    ticketNumber++;
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
