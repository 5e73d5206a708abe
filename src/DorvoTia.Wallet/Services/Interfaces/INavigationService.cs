/*
 * Declares page navigation: push, pop, remove by index or clear the stack, and open or close a
 * modal.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DorvoTia.Wallet.Services.Interfaces
{
    public interface INavigationService
    {
        Task Navigate(ContentPage page);
        void ClearNavigationStack();
        void Pop();
        void Remove(int index);
        Task NavigateModal(ContentPage page);
        void CloseModal();
    }
}
