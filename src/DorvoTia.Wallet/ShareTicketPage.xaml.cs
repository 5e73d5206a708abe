/*
 * Xamarin.Forms page that reads the stored selected item through the properties service, sets it
 * on the given view model and binds the page to that model; the parameterless constructor only
 * loads the XAML.
 */
using DorvoTia.Wallet.ViewModels;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Statics;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorvoTia.Wallet
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareTicketPage : ContentPage
    {
        IPropertiesService _propertiesService;
        public ShareTicketPage(ShareTicketPageViewModel model)
        {
            InitializeComponent();

            _propertiesService = DependencyService.Resolve<IPropertiesService>();
            // The item is read under the SelectedItem key, so it must be stored before this page
            // is built.
            var item = _propertiesService.Get<Item>(UserDataKeys.SelectedItem);

            model.Item = item;

            // The binding context is set after Item is assigned.
            BindingContext = model;
        }

        public ShareTicketPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
