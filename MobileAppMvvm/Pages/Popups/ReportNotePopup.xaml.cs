/*
 * Popup code-behind that keeps a device identifier as its binding context and lets the user
 * activate a license from a file, copy the identifier, close the popup, or push one of four form
 * popups. A license-validation failure plays a sound and offers to pick another file. Any other
 * failure plays a sound and shows an error dialog.
 */
using System;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Validators;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportNotePopup
    {
        public ReportNotePopup(string deviceId)
        {
            InitializeComponent();
            // The raw id string is the binding context. CopyButton reads it back with an `as
            // string` cast, so any other object here would copy null.
            BindingContext = deviceId;
        }

        private async void LicenseButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                await LicenseService.ChoseLicenseFile();
                // The popup is popped only after the file choice completes without throwing, so a
                // failed activation leaves it open.
                await PopupNavigation.PopAsync(true);
                DependencyService.Get<IMessage>().MakeToast("Aktywowano pomyślnie");
            }
            catch (LicenseValidator.LicenseInvalidException ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                if (await PageNavigationHelper.ShowYesNoDialog(ex.Message, "Czy chcesz wybrać kolejny plik?"))
                {
                    // Retrying re-enters this async void handler without awaiting it. Each further
                    // failure asks again until the user declines.
                    LicenseButton_OnClicked(sender, e);
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await PageNavigationHelper.ShowError("Błąd", ex.Message);
            }
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        private async void CopyButton_OnClicked(object sender, EventArgs e)
        {
            await Clipboard.SetTextAsync(BindingContext as string);
            DependencyService.Get<IMessage>().MakeToast("Skopiowano do schowka");
        }

        private async void OpenErrorForm_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new FormErrorPopup());
        }

        private async void OpenMessageForm_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new FormMessagePopup());
        }

        private async void OpenVersionForm_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new FormVersionPopup());
        }

        private async void OpenSupportForm_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PushAsync(new FormSupportPopup());
        }
    }
}
