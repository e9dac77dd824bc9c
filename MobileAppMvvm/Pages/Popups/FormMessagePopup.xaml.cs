/*
 * Code-behind for a popup form that collects a remark and company details, requires four fields,
 * and sends them as an HTML message through RestService. On success it closes popups and shows the
 * returned text in a toast; on failure it plays a sound and shows a dialog.
 */
using System;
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
    public partial class FormMessagePopup : PopupPage
    {
        public FormMessagePopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes only this popup, with animation, and sends nothing.
        /// </summary>
        private async void AnulujButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
        }
        

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Phone is the only optional field; the other four must be non-empty before
                // anything is sent.
                if (string.IsNullOrEmpty(MessageFromUser.Text) || string.IsNullOrEmpty(FirmOfActivitiesFromUser.Text) || string.IsNullOrEmpty(EmailOfActivitiesFromUser.Text) || string.IsNullOrEmpty(NipOfActivitiesFromUser.Text)  )
                {
                    await PageNavigationHelper.ShowInfo("Informacja", "Proszę uzupełnić wszystkie obowiązkowe pola (Twoja uwaga, Firma, NIP, E-Mail)");
                    return;
                }

                RestService service = new RestService(new AppSettings());

                // Builds an HTML body with one bold label and one paragraph per field; an empty
                // phone Text concatenates as an empty string.
                var body = "<p><strong>Uwaga: </strong></p>" +
                           "<p>" + this.MessageFromUser.Text + "</p>" + 

                           "<p><strong>Firma: </strong></p>" +
                           "<p>" + this.FirmOfActivitiesFromUser.Text + "</p>" +

                           "<p><strong>NIP: </strong></p>" +
                           "<p>" + this.NipOfActivitiesFromUser.Text + "</p>" + 

                           "<p><strong>E-Mail: </strong></p>" +
                           "<p>" + this.EmailOfActivitiesFromUser.Text + "</p>" +
                
                           "<p><strong>Telefon: </strong></p>" +
                           "<p>" + this.PhoneOfActivitiesFromUser.Text + "</p>";

                // The text returned by the send is what the toast shows below.
                var messageRet = await service.SendMessageLog(body);

                // Pops twice, closing this popup and the one beneath it on the popup stack.
                await PopupNavigation.PopAsync(true);
                await PopupNavigation.PopAsync(true);
                DependencyService.Get<IMessage>().MakeToast(messageRet);
            }
            catch (LicenseValidator.LicenseInvalidException ex)
            {
                DependencyService.Get<MobileAppMvvm.Interfaces.IAudio>().PlaySound();
                // Either answer ends the handler and leaves the popup open for another attempt.
                if (!await PageNavigationHelper.ShowYesNoDialog(ex.Message,
                    "Czy chcesz wysłać kolejny?"))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<MobileAppMvvm.Interfaces.IAudio>().PlaySound();
                // Any other failure shows its message as an error, and the popup stays open.
                await PageNavigationHelper.ShowError("Błąd", ex.Message);
            }
        }
    }
}
