// Stand-in for Rg.Plugins.Popup: popup pages shown over the current page, kept in one stack.
// There is no screen: a pushed popup is told it appears and its title or type is printed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(object context) { }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>Whether a tap outside the popup closes it.</summary>
        protected virtual bool OnBackgroundClicked() => true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        private static readonly List<PopupPage> _stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => _stack.AsReadOnly();

        public static Task PushAsync(PopupPage page, bool animate = true)
        {
            _stack.Add(page);
            Console.WriteLine("popup shown: " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title));
            page.Parent = Application.Current;
            Xamarin.Forms.Platform.Android.Screen.Render(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopAsync(bool animate = true)
        {
            if (_stack.Count == 0)
                throw new IndexOutOfRangeException("No popup page to pop");
            var page = _stack[_stack.Count - 1];
            _stack.RemoveAt(_stack.Count - 1);
            page.SendDisappearing();
            return Task.CompletedTask;
        }

        public static async Task PopAllAsync(bool animate = true)
        {
            while (_stack.Count > 0)
                await PopAsync(animate);
        }
    }
}
