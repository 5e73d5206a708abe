using System.Linq;
using DorvoTia.Wallet.Models;
using DorvoTia.Wallet.Models.Api.Ticketing.Requests;
using DorvoTia.Wallet.Services.Interfaces;
using DorvoTia.Wallet.Statics;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace DorvoTia.Wallet.Tests
{
    public class JobTests : PhoneTest
    {
        IPropertiesService Properties => DependencyService.Resolve<IPropertiesService>();

        [Fact]
        public void SignInShowsTheOrdersAndAStoredTokenGoesStraightBackToThem()
        {
            SignIn("Alice");
            var screen = WaitFor("Please select one of your orders from the list below.");
            Assert.Contains("item: Summer Fair", screen);
            Assert.Contains("Locked", screen);
            Assert.Equal(4, Properties.Get<Item[]>(UserDataKeys.Orders).Length);

            Start();
            WaitFor("item: Comedy Night");

            // A session that can no longer be refreshed shows no orders.
            Properties.Store("expired", UserDataKeys.AccessToken);
            Properties.Store("revoked", UserDataKeys.RefreshToken);
            Start();
            WaitFor("There are no digital ticket orders to display.");
        }

        class PushingNotificationService : INotificationService
        {
            public void PushToken(int userId) => PushToken(userId, "device-token-" + userId);

            public void PushToken(int userId, string token) =>
                DependencyService.Resolve<ITicketApiService>().PushNotificationToken(new UpdateNotificationTokenRequest { UserId = userId, Token = token });
        }

        [Fact]
        public void SignInPushesTheDeviceTokenForTheUser()
        {
            DependencyService.Register<INotificationService, PushingNotificationService>();
            SignIn("Bob");
            Phone.Settle();
            Assert.Contains("push token stored for bob@example.com: {\"UserId\":2,\"Token\":\"device-token-2\"}", Output);

            // An expired access token is refreshed; a push that still fails is dropped.
            Properties.Store("expired", UserDataKeys.AccessToken);
            Phone.Invoke(() => DependencyService.Get<INotificationService>().PushToken(2, "renewed"));
            Phone.Settle();
            Assert.Contains("push token stored for bob@example.com: {\"UserId\":2,\"Token\":\"renewed\"}", Output);
            Properties.Store("expired", UserDataKeys.AccessToken);
            Properties.Store("revoked", UserDataKeys.RefreshToken);
            Phone.Invoke(() => DependencyService.Get<INotificationService>().PushToken(2, "refused"));
            Phone.Settle();
            Assert.Empty(Phone.Crashes);
        }

        [Fact]
        public void AFailedCodeExchangeClearsTheUserAndGoesBackToTheWelcomeScreen()
        {
            Screen.Tap("Start Here");
            WaitFor("Sign in as");
            TempData.LastCodeVerifier = "a-verifier-that-does-not-match-the-challenge";
            Screen.Tap("Sign in as Alice");

            WaitFor("<Start Here>");
            Assert.Contains("toast: There was an authentication error. Please try logging in again.", Output);
            Assert.Null(Properties.Get<string>(UserDataKeys.AccessToken));
        }

        [Fact]
        public void LogoutAndClearCookiesMakeTheNextSignInAskAgain()
        {
            SignIn("Alice");
            Screen.Tap("Logout");
            WaitFor("<Start Here>");
            Assert.Null(Properties.Get<string>(UserDataKeys.AccessToken));
            Assert.Single(((NavigationPage)Phone.App.MainPage).Navigation.NavigationStack);

            // The web session is kept, so the sign-in goes straight through.
            Screen.Tap("Start Here");
            WaitFor("<Reload Orders>");
            Screen.Tap("Logout");

            Screen.Tap("Clear Cookies");
            Screen.Tap("Start Here");
            WaitFor("Sign in as Bob");
            Screen.Tap("Back");
            WaitFor("<Start Here>");
        }

        [Fact]
        public void TheOrdersListReloadsAndShowsTheStoredCopyOffline()
        {
            SignIn("Carol");
            WaitFor("There are no digital ticket orders to display.");
            Screen.Tap("Logout");
            Screen.Tap("Clear Cookies");

            SignIn("Bob");
            Screen.Tap("Reload Orders");
            Screen.Command("refresh");
            var screen = WaitFor("item: Jazz Evening");
            Assert.DoesNotContain("(refreshing)", screen);

            Screen.Command("network off");
            Phone.Invoke(() => DependencyService.Resolve<INavigationService>().Navigate(new TicketsPage()));
            WaitFor("Please select one of your orders from the list below.");
            Assert.IsType<TicketsPage>(Phone.TopPage);
            Assert.Contains("item: Jazz Evening", Screen.Render());

            Screen.Tap("Reload Orders");
            WaitFor("item: Jazz Evening");
            Screen.Tap("item: Jazz Evening");
            WaitFor("Lead Booker: Bob Baker");
        }

        [Fact]
        public void LockedOrdersOpenOnlyWithTheRightAccessCode()
        {
            SignIn("Alice");
            Screen.Tap("item: Spring Carnival");
            WaitFor("ALERT: Tickets Locked");
            Assert.Contains("These tickets will be available 48 hours before the event.", Output);
            Screen.Command("Dismiss");

            Screen.Command("network off");
            Screen.Tap("item: Winter Gala");
            Assert.DoesNotContain("PROMPT", WaitFor("item: Winter Gala"));
            Screen.Command("network on");

            Screen.Tap("item: Winter Gala");
            WaitFor("PROMPT: Enter Access Code");
            Screen.Command("000000x");
            WaitFor("ALERT: Incorrect Code");
            Screen.Command("Dismiss");

            Screen.Tap("item: Winter Gala");
            WaitFor("PROMPT: Enter Access Code");
            var code = Output.Split('\n').Last(line => line.StartsWith("SMS to Alice Archer")).Split(' ').Last().Trim();
            Screen.Command(code);
            WaitFor("Order Reference: 1002");
        }

        [Fact]
        public void TheDetailPageShowsEachTicketWithItsSeatAndOpensTheVenue()
        {
            SignIn("Alice");
            Screen.Tap("item: Summer Fair");
            var screen = WaitFor("1/3");
            Assert.Contains("Lead Booker: Alice Archer", screen);
            Assert.Contains("Adult Standing", screen);
            Assert.Contains("QR: 800100100001", screen);
            Assert.Contains("A\nF\n12\n", screen.Replace(" ", ""));
            Assert.DoesNotContain("previous_icon", screen);

            Screen.Tap("next_icon");
            Screen.Tap("next_icon");
            screen = WaitFor("3/3");
            Assert.Contains("Child Standing", screen);
            Assert.DoesNotContain("next_icon", screen);
            Screen.Tap("previous_icon");
            WaitFor("2/3");

            Screen.Tap("tap: Summer Fair");
            Assert.Contains("opens: http://maps.google.com/maps?q=Fairground%20Arena%2C%20Leeds", Output);

            Screen.Command("back");
            Screen.Tap("item: Comedy Night");
            screen = WaitFor("This ticket has been resold");
            Assert.Contains("This is a Resale order", screen);
            Assert.Contains("Over 18s only", screen);
            Assert.DoesNotContain("share_icon", screen);
        }

        [Fact]
        public void ATicketIsSharedWithAnAccountOfTheSameSiteAndRevoked()
        {
            SignIn("Alice");
            Screen.Tap("item: Summer Fair");
            WaitFor("1/3");
            Screen.Tap("share_icon");
            var screen = WaitFor("They must have a user account on fairground.example to receive the ticket.");
            Screen.Tap("tap: Summer Fair");
            Assert.Contains("opens: http://maps.google.com/maps?q=Fairground%20Arena%2C%20Leeds", Output);

            Screen.Tap("<Share>");
            Assert.IsType<ShareTicketPage>(Phone.TopPage);
            Assert.DoesNotContain("Unable to share", Screen.Render());

            Screen.Type("Email of Recipient", "carol@example.com");
            Screen.Tap("<Share>");
            WaitFor("Unable to share your tickets with carol@example.com. Please ensure they have a user account on fairground.example");

            Screen.Type("Email of Recipient", "bob@example.com");
            Screen.Tap("<Share>");
            screen = WaitFor("This ticket has been shared with bob@example.com");
            Assert.Contains("toast: You successfully shared your tickets with bob@example.com", Output);
            Assert.DoesNotContain("QR: 800100100001", screen);

            Screen.Command("network off");
            Screen.Tap("revoke_icon");
            WaitFor("This ticket has been shared with bob@example.com");
            Screen.Command("network on");
            Screen.Tap("revoke_icon");
            screen = WaitFor("QR: 800100100001");
            Assert.Contains("toast: You successfully revoked the ticket.", Output);
            Assert.Contains("share_icon", screen);

            Screen.Tap("share_icon");
            Screen.Type("Email of Recipient", "bob@example.com");
            Screen.Command("network off");
            Screen.Tap("<Share>");
            WaitFor("<Close>");
            Screen.Tap("<Close>");
            WaitFor("Order Reference: 1001");
        }

        [Fact]
        public void TheBarcodeServiceEncodesATimedCodeAndTheUsersEmail()
        {
            Properties.Store("alice@example.com", UserDataKeys.UserEmail);
            var barcodes = DependencyService.Resolve<IBarcodeService>();

            var parts = barcodes.Decode(barcodes.Encode("800100100001")).Split('-');

            Assert.Matches("^[0-9]{6}$", parts[0]);
            Assert.Equal("800100100001", parts[1]);
            Assert.Equal("alice@example.com", barcodes.Decode(parts[2]));
        }
    }
}
