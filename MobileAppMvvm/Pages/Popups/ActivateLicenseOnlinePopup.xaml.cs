/*
 * Sends the two entered values to the REST service to activate a license online, then reports the
 * outcome. After the post returns, it closes two popups and, if both fields held text, shows
 * toasts and an informational dialog. A license-validation failure plays a sound and asks a yes/no
 * question, while any other exception plays a sound and shows its message.
 */
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Validators;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivateLicenseOnlinePopup : PopupPage
    {
        public ActivateLicenseOnlinePopup()
        {
            // Creates the FvNumber and Nip entries from the compiled XAML, which the click handler
            // reads.
            this.InitializeComponent();
        }

        async void OkButton_OnClicked(object sender, System.EventArgs e)
        {
            try
            {
                // A new service and settings object are built on each click, so nothing carries
                // over between attempts.
                RestService rs = new RestService(new AppSettings());
                var s = await rs.PostLicense(FvNumber.Text, Nip.Text);
                // Two pops remove this popup and the one beneath it before any message is shown.
                await PopupNavigation.PopAsync();
                await PopupNavigation.PopAsync();
                if (!string.IsNullOrEmpty(FvNumber.Text) && !string.IsNullOrEmpty(Nip.Text))
                {
                    DependencyService.Get<IMessage>().MakeToast("Aktywowano pomyślnie");
                    // The server's returned text gets its own toast only when it is non-empty.
                    if (!string.IsNullOrEmpty(s))
                    {
                        DependencyService.Get<IMessage>().MakeToast(s);
                    }
                    await PageNavigationHelper.ShowYesNoDialog("Czy wiesz, że ...", "Należy wyrejestrować licencję (Menu boczne -> Licencja -> Wyrejestruj licencję), gdy: chcesz odinstalować aplikację, chesz zmienić/podnieść wersję lub gdy chcesz przenieść aplikację i licencję na inne urządzenie.");
                }
            }
            catch (LicenseValidator.LicenseInvalidException exu)
            {
                DependencyService.Get<IAudio>().PlaySound();
                // Both answers end the handler.
                if (!await PageNavigationHelper.ShowYesNoDialog(exu.Message, $"Czy chcesz wybrać kolejny plik?"))
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await PageNavigationHelper.ShowError("Błąd", ex.Message);
            }
        }
    }
}
