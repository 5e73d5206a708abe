/*
 * Shows one order's details and, each time the page appears, rebinds it to a model built from the
 * matching order in a freshly fetched list, then stores that whole list under the orders key. The
 * constructor resolves the services and binds the given model, which OnAppearing later reads back.
 * Nothing happens on appearance unless the bound context is a TicketDetailPageViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using DorvoTia.Wallet.ViewModels;

namespace DorvoTia.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TicketDetailPage : ContentPage
    {
        private readonly ITicketApiService _ticketApiService;
        private readonly IPropertiesService _propertiesService;
        private readonly INavigationService _navigationService;

        public TicketDetailPage(TicketDetailPageViewModel model)
        {
            InitializeComponent();
            
            _ticketApiService = DependencyService.Resolve<ITicketApiService>();
            _propertiesService = DependencyService.Resolve<IPropertiesService>();
            _navigationService = DependencyService.Resolve<INavigationService>();
            
            BindingContext = model;
        }

        protected override async void OnAppearing()
        {
            if (!(BindingContext is TicketDetailPageViewModel model))
            {
                return;
            }

            Item selectedItem = model.Item;

            // Runs on every appearance, so returning from another page refetches all orders.
            List<Item> orders = null;
            try
            {
                // Only WebException is caught here, leaving orders null.
                orders = await _ticketApiService.RefreshOrders();
            }
            catch (WebException)
            {
            }
            // No list, as when offline, keeps the page and the stored orders as they are.
            if (orders == null)
            {
                return;
            }
            // Matches on OrderId; if the order is no longer listed, the old model stays bound, yet
            // the new list is still stored below.
            Item refreshedItem = orders.FirstOrDefault(x => x.OrderId == selectedItem.OrderId);
            if (refreshedItem != null)
            {
                TicketDetailPageViewModel refreshedModel = new TicketDetailPageViewModel(refreshedItem);

                // The next appearance matches against this new model's item.
                BindingContext = refreshedModel;
            }

            _propertiesService.Store(orders, UserDataKeys.Orders);
        }
    }
}
