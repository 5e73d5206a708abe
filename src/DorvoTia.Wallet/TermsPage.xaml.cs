/*
 * Code-behind for a Xamarin.Forms content page whose constructor only loads its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DorvoTia.Wallet
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class TermsPage : ContentPage
  {
    public TermsPage()
    {
      InitializeComponent();
    }
  }
}
