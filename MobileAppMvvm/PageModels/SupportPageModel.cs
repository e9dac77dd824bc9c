/*
 * Offers two support actions. One opens a URL passed as the command parameter. The other shows a
 * ReportNotePopup built with the device id from LicenseService.
 */
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Services.Concrete;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class SupportPageModel : FreshBasePageModel
    {
        public Command<String> NavigateToUri => new Command<string>((string url) =>
        {
            // The parameter must be an absolute URL string; new Uri throws on null or relative
            // input.
            Device.OpenUri(new Uri(url));
        });

        public Command ReportNote => new Command(async () =>
        {
            await PopupNavigation
                .PushAsync(new ReportNotePopup(LicenseService.GetDeviceId()));   
        });
    }
}
