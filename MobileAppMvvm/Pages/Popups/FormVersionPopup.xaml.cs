/*
 * Lets a user request a software version through a popup form and send the request to a server.
 * Cancel just closes the popup. OK checks that the required fields are filled and builds an HTML
 * message from all five fields. It sends the message through RestService, closes two popups, and
 * shows the server's reply as a toast. Any failure plays a sound and shows a dialog with the
 * exception's message.
 */
using System;
using System.Net;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Validators;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormVersionPopup
    {
        public FormVersionPopup()
        {
            InitializeComponent();
        }

        private async void AnulujButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Only the message, firm, e-mail and NIP fields are required, so the phone may be
                // left empty. Whitespace-only text still passes this check.
                if (string.IsNullOrEmpty(MessageFromUser.Text) || string.IsNullOrEmpty(FirmOfActivitiesFromUser.Text) ||
                    string.IsNullOrEmpty(EmailOfActivitiesFromUser.Text) || string.IsNullOrEmpty(NipOfActivitiesFromUser.Text))
                {
                    await PageNavigationHelper.ShowInfo("Informacja", "Proszę uzupełnić wszystkie obowiązkowe pola (Jaka jest potrzebna wersja, Firma, NIP, E-Mail)");
                    return;
                }
                var apiService = new RestService(new AppSettings());
                // Each value is HTML-encoded, so input such as "<b>" is sent as "&lt;b&gt;" and
                // cannot change the message's markup.
                var message =
                    $"<p><strong>Prośba o wersję: </strong></p><p>{WebUtility.HtmlEncode(MessageFromUser.Text)}</p>" +
                    $"<p><strong>Firma: </strong></p><p>{WebUtility.HtmlEncode(FirmOfActivitiesFromUser.Text)}</p>" +
                    $"<p><strong>NIP: </strong></p><p>{WebUtility.HtmlEncode(NipOfActivitiesFromUser.Text)}</p>" +
                    $"<p><strong>E-Mail: </strong></p><p>{WebUtility.HtmlEncode(EmailOfActivitiesFromUser.Text)}</p>" +
                    $"<p><strong>Telefon: </strong></p><p>{WebUtility.HtmlEncode(PhoneOfActivitiesFromUser.Text)}</p>";
                var messageRet = await apiService.SendVersionLog(message);
                await PopupNavigation.PopAsync(true);
                // The second pop removes the popup beneath this one, so both close before the
                // toast appears.
                await PopupNavigation.PopAsync(true);
                DependencyService.Get<IMessage>().MakeToast(messageRet);
            }
            catch (LicenseValidator.LicenseInvalidException ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await PageNavigationHelper.ShowYesNoDialog(ex.Message, "Czy chcesz wysłać kolejny?");
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await PageNavigationHelper.ShowError("Błąd", ex.Message);
            }
        }
    }
}
