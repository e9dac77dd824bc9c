/*
 * Android side of IVirtualKeyboard, registered with the Xamarin.Forms DependencyService by the
 * assembly attribute so shared code can show or hide the soft keyboard.
 */
using Android.Content;
using Android.Views.InputMethods;
using MobileAppMvvm.Droid.PlatformMethods;
using MobileAppMvvm.Interfaces;
using Xamarin.Forms;
using Application = Android.App.Application;

[assembly: Dependency(typeof(VirtualKeyboard))]
namespace MobileAppMvvm.Droid.PlatformMethods
{
    public class VirtualKeyboard : IVirtualKeyboard
    {
        /// <summary>
        /// Looked up anew from the application context on every access.
        /// </summary>
        private static InputMethodManager Keyboard
            => (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);

        public void ShowKeyboard() => Keyboard.ShowSoftInput();

        public void HideKeyboard() => Keyboard.HideSoftInput();
    }
}
