/*
 * A popup that shows a device id and lets the user copy it, load a license file, or open an online
 * activation popup. The device id is the page's binding context, which the copy handler reads
 * back. Failures play a sound and show a dialog.
 */
using System;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Validators;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePopup : PopupPage
    {
        public LicensePopup(string deviceId)
        {
            InitializeComponent();
            // The raw string is the binding context, so the XAML binds to it directly and the copy
            // handler casts it back.
            BindingContext = deviceId;
        }

        private async void LicenseButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                await LicenseService.ChoseLicenseFile();
                // Closing happens only after the license call returns without throwing, so on any
                // failure the popup stays open.
                await PopupNavigation.PopAsync();
                DependencyService.Get<IMessage>().MakeToast("Aktywowano pomyślnie");
            }
            catch (LicenseValidator.LicenseInvalidException x)
            {
                DependencyService.Get<IAudio>().PlaySound();
                // Declining the dialog ends the flow; accepting it restarts the whole handler, so
                // the user picks another file.
                if (! await PageNavigationHelper.ShowYesNoDialog(x.Message, "Czy chcesz wybrać kolejny plik?"))
                    return;
                LicenseButton_OnClicked(sender, e);
            }
            catch (Exception x)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await PageNavigationHelper.ShowError("Błąd", x.Message);
            }
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        private async void CopyButton_OnClicked(object sender, EventArgs e)
        {
            // If the binding context is not a string, the cast yields null.
            await Xamarin.Essentials.Clipboard.SetTextAsync(BindingContext as string);
            DependencyService.Get<IMessage>().MakeToast("Skopiowano do schowka");
        }

        private async void CheckLicense_OnClicked(object sender, EventArgs e)
        {
            // The activation popup is pushed on top, leaving this one beneath it.
            await PopupNavigation.PushAsync(new ActivateLicenseOnlinePopup());
        }
    }
}
