/*
 * Drives app navigation through whatever page is currently Application.Current.MainPage, either
 * replacing that page outright or pushing, popping and alerting through it. Exceptions from the
 * push, pop and alert calls are caught and dropped, so callers cannot tell a failed navigation
 * from a successful one. DisplayAlert reports failure as false, the same value as a cancel tap.
 */
using System;
using System.Threading.Tasks;
using TalviRen.MenuPages;
using TalviRen.Pages;
using Xamarin.Forms;

namespace TalviRen.Services
{
    public class PageService : IPageService
    {
        /// <summary>
        /// Yields null when MainPage is not a MenuCategoryPages, because the as-cast does not
        /// throw.
        /// </summary>
        MenuCategoryPages RootPage { get => Application.Current.MainPage as MenuCategoryPages; }

        public void BackToRoot()
        {
            Application.Current.MainPage = new CheckIfAllok();
        }

        public void RedirectToOutletsPage()
        {
            // Setting MainPage replaces the whole navigation stack, so this new NavigationPage
            // starts with SelectOutLet as its root.
            Application.Current.MainPage = new NavigationPage(new SelectOutLet())
            {
                BarBackgroundColor = Color.FromHex("1A2155"),
                BarTextColor = Color.White
            };
        }

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            try
            {
                return await Application.Current.MainPage.DisplayAlert(title, message, accept, cancel);
                

            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public async Task Pop()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PopAsync();
                

            }
            catch (Exception ex)
            {
            }
        }

        public async Task PopModel()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
            catch (Exception ex)
            {
            }
        }

        public async Task PushAsync(Page page)
        {
            try
            {

                await Application.Current.MainPage.Navigation.PushAsync(page);


            }
            catch (Exception ex)
            {
            }
        }
    }
}
