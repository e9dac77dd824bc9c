/*
 * Shows alerts and yes/no dialogs on the page at the top of the main page's navigation stack, and
 * does nothing when that stack is empty. ShowError and ShowInfo get that page through CurrentPage,
 * while ShowYesNoDialog reads the stack itself. All of them need Application.Current.MainPage to
 * be set before they are called.
 */
using Xamarin.Forms;
using System.Linq;
using System.Threading.Tasks;

namespace MobileAppMvvm.Helpers
{
    public static class PageNavigationHelper
    {

        public static async Task ShowError(string title, string content)
        {
            Page page = await CurrentPage();
            if (page != null)
            {
                // ShowError and ShowInfo build the same single-button alert, and the awaited task
                // completes once the user dismisses it.
                await page.DisplayAlert(title, content, "Ok");
            }
        }
        public static async Task ShowInfo(string title, string content)
        {
            Page page = await CurrentPage();
            if (page != null)
            {
                await page.DisplayAlert(title, content, "Ok");
            }
        }

        public static async Task<bool> ShowYesNoDialog(string title, string content)
        {
            var page = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
            // The && short-circuits, so an empty stack returns false without showing a dialog;
            // otherwise the result is true only when the first button label ("Tak") is chosen.
            return page != null && await page.DisplayAlert(title, content, "Tak", "Nie");
        }
        /// <summary>
        /// Null on an empty navigation stack, so the callers show nothing.
        /// </summary>
        public static Task<Page> CurrentPage()
        {
            // This is wrapped in an already completed Task so callers can await it; no
            // asynchronous work happens here.
            return Task.FromResult(Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault());
        }

    }

}
