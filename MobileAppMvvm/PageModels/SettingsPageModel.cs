/*
 * Hub for the settings screens. It loads AppSettings at construction and passes that same instance
 * to each settings page model it pushes, so every sub-page edits one shared object. The user
 * permission settings are guarded by an admin password popup, and the client service checks the
 * entered password.
 */
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.Helpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class SettingsPageModel : FreshBasePageModel
    {
        private AppSettings _settings;
        private readonly IClientService _clientService;

        public AppSettings Settings
        {
            get { return _settings; }
            set
            {
                if (object.Equals(_settings, value)) return;

                _settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        public SettingsPageModel(ISettingsService settingsService, IClientService clientService)
        {
            _clientService = clientService;
            // Read loads the stored values into the instance before it is handed to any sub-page.
            Settings = settingsService.Get();
            Settings.Read();
        }

        /// <summary>
        /// This command and the three below differ only in the page model they push. Each passes
        /// Settings as init data.
        /// </summary>
        public Command ShowServerSettings
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<ServerSettingsPageModel>(Settings);
                });
            }
        }

        public Command ShowApplicationSettings
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<ApplicationSettingsPageModel>(Settings);
                });
            }
        }

        public Command ShowSynchronizationSettings
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<SynchronizationSettingsPageModel>(Settings);
                });
            }
        }

        public Command ShowCustomSettings
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.PushPageModel<CustomSettingsPageModel>(Settings);
                });
            }
        }

        public Command ShowUserPermissionSettings
        {
            get
            {
                return new Command(async () =>
                {
                    var popup = new AdminPasswordPopup();
                    // The cancel handler is empty, so cancelling causes no navigation.
                    popup.OnCancelClicked += (se, val) =>
                    {
                    };
                    popup.OnOkClicked += async (se, val) =>
                    {
                        // The entered value goes to CheckAdminPassword. Success pushes the
                        // permission settings with the shared Settings. Failure plays a sound and
                        // shows an error alert, and no page is pushed.
                        if (_clientService.CheckAdminPassword(val))
                            await CoreMethods.PushPageModel<UserPermissionSettingsPageModel>(Settings);
                        else
                        {
                            DependencyService.Get<IAudio>().PlaySound();
                            await CoreMethods.DisplayAlert("Błąd", "Podano nieprawidłowe hasło", "ok");
                        }
                    };
                    // The handlers are attached before the popup is pushed, so its buttons are
                    // already wired when it appears.
                    await PopupNavigation.PushAsync(popup);
                });
            }
        }
    }
}
