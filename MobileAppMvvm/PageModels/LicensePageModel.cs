/*
 * Backs the license screen, which shows the device identifier and whether the app runs as a demo
 * or a full version. It offers commands to open a link, copy the device id, deregister the license
 * through the REST service, and open the activation popup. IsDemo starts from App.AppDetails.Demo
 * when the page model is created, and Info is recomputed from IsDemo.
 */
using System;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Services.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class LicensePageModel : FreshBasePageModel
    {
        private IRestService _restService;
        /// <summary>
        /// The identifier is resolved through DependencyService on every read, so the platform
        /// implementation is queried each time the value is bound or copied.
        /// </summary>
        public string DeviceId => DependencyService.Get<ILicenseChecker>().GetDeviceId();

        public string Info => IsDemo ? "Aplikacja działa w wersji demo" : "Aplikacja działa w pełnej wersji";

        /// <summary>
        /// The setter also raises Info, because Info's text is derived from IsDemo and would
        /// otherwise stay stale in the view.
        /// </summary>
        public bool IsDemo
        {
            get { return _idDemo; }
            set
            {
                if (_idDemo == value)
                    return;

                _idDemo = value;
                RaisePropertyChanged(nameof(Info));
                RaisePropertyChanged(nameof(IsDemo));
            }
        }

        /// <summary>
        /// The field initializer runs once per instance. Later changes to App.AppDetails.Demo are
        /// not reflected unless IsDemo is set.
        /// </summary>
        private bool _idDemo = App.AppDetails.Demo;

        public LicensePageModel(IRestService restService)
        {
            _restService = restService;
        }

        public Command<string> NavigateToUri
        {
            get
            {
                return new Command<string>(url =>
                {
                    Device.OpenUri(new Uri(url));
                });
            }
        }

        public Command CopyDeviceId
        {
            get
            {
                return new Command(async () =>
                {
                    // The toast is shown only after the clipboard write has completed.
                    await Clipboard.SetTextAsync(DeviceId);
                    DependencyService.Get<IMessage>().MakeToast("Skopiowano do schowka");
                });
            }
        }

        public Command RemoveLicense
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        // The page is popped and the confirmation shown only after the server call
                        // returns. An exception from any of these three awaits lands in the catch,
                        // which shows the connection-failure alert.
                        await _restService.RemoveLicenseFromServer();
                        await CoreMethods.PopPageModel(false, true);
                        await CoreMethods.DisplayAlert("Komunikat", "Wyrejestrowano licencje", "ok");
                    }
                    catch (Exception e)
                    {
                        await CoreMethods.DisplayAlert("Komunikat",
                            "Nie udało się połaczyć z serwerem licencji. Licencja nie została wyrejestrowana. Sprawdź połączenie z internetem i spróbluj ponownie.",
                            "ok");
                    }
                });
            }
        }

        public Command ActivateLicense
        {
            get
            {
                return new Command(async () =>
                {
                    // The popup gets its id from LicenseService.GetDeviceId rather than from the
                    // DeviceId property above.
                    await PopupNavigation.PushAsync(new LicensePopup(LicenseService.GetDeviceId()));
                });
            }
        }
    }
}
