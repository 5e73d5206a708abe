/*
 * Wraps Xamarin.Forms navigation on the application's current main page. It can push pages or
 * modals, pop, remove a page by its stack index, and reset the app to a fresh MainPage inside a
 * new NavigationPage. Each call reads Application.Current.MainPage anew, so after
 * ClearNavigationStack all later pushes land on the new navigation page.
 */
using System.Threading.Tasks;
using DorvoTia.Wallet.Services.Interfaces;
using Xamarin.Forms;

namespace DorvoTia.Wallet.Services
{
    public class NavigationService : INavigationService
    {
        public async Task Navigate(ContentPage page)
        {
            await Application.Current.MainPage.Navigation.PushAsync(page);
        }

        public async Task NavigateModal(ContentPage page)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(page);
        }

        /// <summary>
        /// Because the method is async void, the caller cannot await the pop, and an exception is
        /// raised on the synchronization context instead of being returned.
        /// </summary>
        public async void Pop()
        {
            await Application.Current.MainPage.Navigation.PopAsync();
        }

        public async void ClearNavigationStack() {
            // Assigning a new MainPage drops the previous page hierarchy as a whole instead of
            // popping its pages one by one.
            NavigationPage navPage = new NavigationPage(new MainPage());
            Application.Current.MainPage = navPage;
            if(Application.Current.MainPage.Navigation.NavigationStack.Count > 1 )
            {
                await Application.Current.MainPage.Navigation.PopToRootAsync();
            }
        }

        public void Remove(int index)
        {
            // Index 0 is the root page; an index outside the stack throws instead of being
            // ignored.
            Page p = Application.Current.MainPage.Navigation.NavigationStack[index];
            Application.Current.MainPage.Navigation.RemovePage(p);
        }

        public void CloseModal()
        {
            // PopModalAsync is started but not awaited, so this method returns before the modal
            // has closed.
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
