/*
 * Collects an error report from the user in a popup and sends it through RestService. Pressing OK
 * checks four required fields and wraps every field in labelled HTML paragraphs. It awaits the
 * send result, closes two popups and shows the result as a toast. Failures play a sound and open a
 * dialog, leaving the popup open.
 */
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Validators;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormErrorPopup : PopupPage
    {

        public FormErrorPopup()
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
                // Only the error description, firm, e-mail and NIP fields are required; the
                // activity description and phone may be empty and are still included in the
                // message.
                if (string.IsNullOrEmpty(MessageFromUser.Text) ||
                    string.IsNullOrEmpty(FirmOfActivitiesFromUser.Text) ||
                    string.IsNullOrEmpty(EmailOfActivitiesFromUser.Text) ||
                    string.IsNullOrEmpty(NipOfActivitiesFromUser.Text)
                    )
                {
                    await PageNavigationHelper.ShowInfo("Informacja", "Proszę uzupełnić wszystkie obowiązkowe pola (Opis błędu, Firma, NIP, E-Mail)");

                    return;
                }

                RestService restService = new RestService(new Models.AppSettings());

                // String concatenation turns a null Text from an optional field into an empty
                // paragraph.
                string message = "<p><strong>Opis błedu: </strong></p>" +
                     "<p>" + MessageFromUser.Text + "</p>" +
                     "<p><strong>Opis czynnoci: </strong></p>" +
                     "<p>" + MessageDescriptionOfActivitiesFromUser.Text + "</p>" +
                     "<p><strong>Firma: </strong></p>" +
                     "<p>" + FirmOfActivitiesFromUser.Text + "</p>" +
                     "<p><strong>NIP: </strong></p>" +
                     "<p>" + NipOfActivitiesFromUser.Text + "</p>" +
                     "<p><strong>E-Mail: </strong></p>" +
                     "<p>" + EmailOfActivitiesFromUser.Text + "</p>" +
                     "<p><strong>Telefon: </strong></p>" +
                     "<p>" + PhoneOfActivitiesFromUser.Text + "</p>";

                string messageRet = await restService.SendErrorLog(message);

                // Popping twice closes this popup and then the popup beneath it on the popup
                // stack.
                await PopupNavigation.PopAsync(true);

                await PopupNavigation.PopAsync(true);

                // The toast shows whatever text SendErrorLog returned.
                DependencyService.Get<IMessage>().MakeToast(messageRet);

            }
            catch (LicenseValidator.LicenseInvalidException licenseInvalidException)
            {
                DependencyService.Get<IAudio>().PlaySound();

                // Nothing follows this check, so either answer ends the handler with the popup
                // still open.
                if (!await PageNavigationHelper.ShowYesNoDialog(licenseInvalidException.Message, "Czy chcesz wysłać kolejny?"))
                {
                    return;
                }
            }
            
            catch (Exception ex)
            {
                // Any other failure shows its message and keeps the form, so the user can press OK
                // again.
                DependencyService.Get<IAudio>().PlaySound();

                await PageNavigationHelper.ShowError("Błąd", ex.Message);
            }
        }
    }
}
