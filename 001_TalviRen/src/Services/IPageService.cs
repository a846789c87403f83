/*
 * Navigation contract: push and pop pages, PopModel, return to the root or the outlets page, and
 * show an alert that yields a bool.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalviRen.Services
{
	public interface IPageService
	{
		Task PushAsync(Page page);
		Task Pop();
        Task PopModel();
        void BackToRoot();
        void RedirectToOutletsPage();
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);

    }

}
