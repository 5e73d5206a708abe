/*
 * Loads and lists orders. The constructor starts PrepareOrders, which fetches orders from the
 * ticket API when the device has internet access and reads the stored copy otherwise, then sets a
 * message saying whether there are any. RefreshOrderList fetches again for pull-to-refresh.
 * Fetched orders are stored under UserDataKeys.Orders and passed through ParseOrders before they
 * become Orders. LogOut removes user data and clears the navigation stack.
 */
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DorvoTia.Wallet.ViewModels
{
    public class TicketsPageViewModel : INotifyPropertyChanged
    {

        private ITicketApiService _seeApiService;
        private IPropertiesService _propertiesService;
        private IUserService _userService;
        private INavigationService _navigationService;
        private bool _isRefreshing;

        public TicketsPageViewModel()
        {
            _seeApiService = DependencyService.Resolve<ITicketApiService>();
            _propertiesService = DependencyService.Resolve<IPropertiesService>();
            _userService = DependencyService.Resolve<IUserService>();
            _navigationService = DependencyService.Resolve<INavigationService>();

            OnRefreshList = new Command(RefreshOrderList);
            OnLogout = new Command(LogOut);

            PrepareOrders();
        }

        /// <summary>
        /// Backing store for Orders; the Orders setter raises nothing, so each writer raises the
        /// Orders change itself.
        /// </summary>
        private ObservableCollection<Item> _orders { get; set; }
        public ObservableCollection<Item> Orders
        {
            get
            {
                return _orders;
            }
            set
            {
                _orders = value;
            }
        }

        public ICommand OnRefreshList { get; private set; }
        public ICommand OnLogout { get; private set; }

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Pull to refresh. A null or failed result keeps the current list and cache; IsRefreshing is
        /// cleared either way.
        /// </summary>
        public async void RefreshOrderList()
        {
            IsRefreshing = true;

            try
            {
                var items = await _seeApiService.RefreshOrders();
                if (items != null)
                {
                    // RefreshOrders returns the list itself, while GetOrders below wraps it in
                    // Items; both are stored under the same key.
                    _propertiesService.Store(items, UserDataKeys.Orders);
                    Orders = ParseOrders(items);
                    OnPropertyChanged(nameof(Orders));
                }
            }
            catch (WebException)
            {
                // Offline or refused: as with a null result, the list and cache stay.
            }

            IsRefreshing = false;
        }

        private void LogOut()
        {
            _userService.RemoveUserData();
            _navigationService.ClearNavigationStack();
        }

        /// <summary>
        /// True once any list, even an empty one, has been set; it raises no change of its own.
        /// </summary>
        public bool IsOrderSelectVisible => Orders != null;
        public string TicketListMessage { get; set; }

        /// <summary>
        /// Runs from the constructor without being awaited, so the view can bind before orders and
        /// the message are set; both raise their change once set.
        /// </summary>
        private async void PrepareOrders()
        {
            // Read before the connectivity check but used only when there is no internet access.
            var storedOrders = _propertiesService.Get<List<Item>>(UserDataKeys.Orders);

            // Connectivity comes from Xamarin.Essentials; only full internet access counts, so
            // limited or local access takes the stored path.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    var items = await _seeApiService.GetOrders();
                    if (items != null)
                    {
                        _propertiesService.Store(items.Items, UserDataKeys.Orders);
                        _orders = ParseOrders(items.Items);
                    }
                }
                catch (WebException)
                {
                    // A failed load, like a null one, leaves no orders to show.
                }
            }
            else
            {
                if (storedOrders != null)
                {
                    _orders = ParseOrders(storedOrders);
                }
            }

            // An empty list and no list both give the no-orders message.
            var ticketMessage = _orders != null && _orders.Any()
                    ? "Please select one of your orders from the list below."
                    : "There are no digital ticket orders to display.";

            TicketListMessage = ticketMessage;
            OnPropertyChanged(nameof(Orders));
            OnPropertyChanged(nameof(TicketListMessage));
        }

        /// <summary>
        /// Places orders whose first order items compare equal next to each other. Groups follow
        /// the first appearance of each key and keep the orders' input order, so A, B, C with A and
        /// C sharing a key become A, C, B. First throws for an order with no order items.
        /// </summary>
        private ObservableCollection<Item> ParseOrders(List<Item> items)
        {

            var groupedOrders = items
                .GroupBy(x => x.OrderItems.First())
                .SelectMany(c => c);
            return new ObservableCollection<Item>(groupedOrders.ToList());
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
