/*
 * Checks the welcome screen on the shared device: its buttons and the terms page, that a second
 * App can be built in the same process, and that Start Here while offline only shows a toast.
 */
using Xamarin.Forms;
using Xunit;

namespace DorvoTia.Wallet.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartsOnTheWelcomeScreenAndOpensTheTerms()
        {
            var screen = WaitFor("===== MainPage =====");
            Assert.Contains("<Start Here>", screen);
            Assert.Contains("<Terms and Conditions>", screen);

            Screen.Tap("Terms and Conditions");
            WaitFor("1. This ticket is not refundable.");

            Screen.Command("back");
            WaitFor("<Start Here>");
        }

        [Fact]
        public void TheAppStartsAgainInTheSameProcessAsARecreatedActivityDoes()
        {
            App again = null;
            Phone.Invoke(() =>
            {
                try
                {
                    again = new App();
                }
                finally
                {
                    // Constructing an Application sets Application.Current, so it is pointed back
                    // at the device's App, or later tests would drive the new instance.
                    Application.Current = Phone.App;
                }
            });
            Assert.IsType<MainPage>(((NavigationPage)again.MainPage).CurrentPage);
        }

        [Fact]
        public void StartHereWithoutInternetToasts()
        {
            // With the network off, tapping Start Here must toast and not open LoginPage.
            Screen.Command("network off");
            Screen.Tap("Start Here");
            Assert.Contains("toast: There is no internet connectivity.", Output);
            Assert.DoesNotContain("LoginPage", Screen.Render());
        }
    }
}
