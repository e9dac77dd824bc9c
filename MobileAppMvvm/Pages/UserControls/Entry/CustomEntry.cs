using MobileAppMvvm.Interfaces;
using Xamarin.Forms;

namespace MobileAppMvvm.Pages.UserControls.Entry
{
    /// <summary>
    /// An entry whose on-screen keyboard shows on focus only when ShowVirtualKeyboardOnFocus is
    /// on; the page models show and hide it through the platform's IVirtualKeyboard.
    /// </summary>
    public class CustomEntry : Xamarin.Forms.Entry
    {
        public static readonly BindableProperty ShowVirtualKeyboardOnFocusProperty =
            BindableProperty.Create(nameof(ShowVirtualKeyboardOnFocus), typeof(bool), typeof(CustomEntry), true);

        public bool ShowVirtualKeyboardOnFocus
        {
            get => (bool)GetValue(ShowVirtualKeyboardOnFocusProperty);
            set => SetValue(ShowVirtualKeyboardOnFocusProperty, value);
        }

        public CustomEntry()
        {
            Focused += (s, e) =>
            {
                if (ShowVirtualKeyboardOnFocus)
                    ShowKeyboard();
                else
                    HideKeyboard();
            };
        }

        public void ShowKeyboard() => DependencyService.Get<IVirtualKeyboard>()?.ShowKeyboard();

        public void HideKeyboard() => DependencyService.Get<IVirtualKeyboard>()?.HideKeyboard();
    }
}
