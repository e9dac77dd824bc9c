/*
 * Collects a support request in a popup, checks that the mandatory fields are filled, builds an
 * HTML message from them and sends it through RestService. On success it closes two popups and
 * shows the server's reply as a toast. On failure it plays a sound and shows a dialog, and this
 * popup stays open. Cancel just closes the popup.
 */
namespace MobileAppMvvm.Pages.Popups
{
    using System;
    using System.Net;
    using Rg.Plugins.Popup.Services;
    using MobileAppMvvm.Helpers;
    using MobileAppMvvm.Interfaces;
    using MobileAppMvvm.Models;
    using MobileAppMvvm.Services.Concrete;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Rg.Plugins.Popup.Pages;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FormSupportPopup : PopupPage
    {
        public FormSupportPopup()
        {
            InitializeComponent();
        }

        private async void AnulujButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            try
            {
                // Phone is the only optional field. An empty message, firm, e-mail or NIP stops
                // here before any request is made.
                if (string.IsNullOrEmpty(MessageFromUser.Text) || string.IsNullOrEmpty(FirmOfActivitiesFromUser.Text) || string.IsNullOrEmpty(EmailOfActivitiesFromUser.Text) || string.IsNullOrEmpty(NipOfActivitiesFromUser.Text))
                {
                    await PageNavigationHelper.ShowInfo("Informacja", "Proszę uzupełnić wszystkie obowiązkowe pola (Opis potrzebnego wsparcia, Firma, NIP, E-Mail)");
                    return;
                }

                var webSrv = new RestService(new AppSettings());
                // Each value is HTML-encoded so that typed characters such as < or & show up as
                // text instead of changing the HTML body sent to the server.
                var comment = $"<p><strong>Prośba o wsparcie: </strong></p><p>{WebUtility.HtmlEncode(MessageFromUser.Text)}</p>" +
                              $"<p><strong>Firma: </strong></p><p>{WebUtility.HtmlEncode(FirmOfActivitiesFromUser.Text)}</p>" +
                              $"<p><strong>NIP: </strong></p><p>{WebUtility.HtmlEncode(NipOfActivitiesFromUser.Text)}</p>" +
                              $"<p><strong>E-Mail: </strong></p><p>{WebUtility.HtmlEncode(EmailOfActivitiesFromUser.Text)}</p>" +
                              $"<p><strong>Telefon: </strong></p><p>{WebUtility.HtmlEncode(PhoneOfActivitiesFromUser.Text)}</p>";

                var messageRet = await webSrv.SendSupportLog(comment);
                // These two pops close this popup and the one beneath it, so the popup stack must
                // hold both.
                await PopupNavigation.PopAsync();
                await PopupNavigation.PopAsync();
                DependencyService.Get<IMessage>().MakeToast(messageRet);
            }
            catch (Validators.LicenseValidator.LicenseInvalidException licenseEx)
            {
                DependencyService.Get<IAudio>().PlaySound();
                // Whichever answer is given, the method ends here and this popup stays open with
                // its fields intact.
                bool bYesNo = await PageNavigationHelper.ShowYesNoDialog(licenseEx.Message, "Czy chcesz wysłać kolejny?");
                if (bYesNo == false)
                    return;
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await PageNavigationHelper.ShowError("Błąd", ex.Message);
            }
        }
    }
}
