/*
 * Backs a user permission settings page bound to the shared AppSettings. Init reloads the
 * settings. ViewIsAppearing asks the client service for the proxy type on a worker thread and sets
 * isEnableForNexo from it. The save command writes the settings and closes the page. Connection
 * failures play a sound, show an alert and pop the page.
 */
using Acr.UserDialogs;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using System;
using System.Threading.Tasks;
using FreshMvvm;
using Xamarin.Forms;
using System.ServiceModel;
using System.Net;
using CommonM.Models;

namespace MobileAppMvvm.PageModels
{
    public class UserPermissionSettingsPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Shared settings object from the init data; Init reads it and SaveSettings writes it
        /// back.
        /// </summary>
        private AppSettings _appSettings;
        
        public AppSettings Settings
        {
            get
            {
                return _appSettings;
            }
            set
            {
                if (object.Equals(_appSettings, value))
                    return;
                _appSettings = value;
                RaisePropertyChanged("Settings");
            }
        }

        private readonly IClientService _clientService;
        /// <summary>
        /// Bound flag set on each appearance from the proxy type.
        /// </summary>
        private bool _isEnableForNexo;
        public bool isEnableForNexo
        {
            get
            {
                return _isEnableForNexo;
            }
            set
            {
                if (_isEnableForNexo == value)
                    return;

                _isEnableForNexo = value;
                RaisePropertyChanged("isEnableForNexo");
            }
        }

        public UserPermissionSettingsPageModel(IClientService clientService)
        {
            _clientService = clientService;
        }
        /// <summary>
        /// base.Init runs first here, before the settings are read. initData must be an
        /// AppSettings, or the as-cast gives null and Read throws.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            Settings = initData as AppSettings;
            Settings.Read();
        }

        /// <summary>
        /// A new Command on each read. It saves Settings as it stands, with no checks, then
        /// confirms and pops the page.
        /// </summary>
        public Command SaveSettings
        {
            get
            {
                return new Command(async () =>
                {
                    Settings.Save();
                    await CoreMethods.DisplayAlert("Informacja", "Zapisano", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });

            }
        }

        /// <summary>
        /// Only the proxy type is fetched, inside Task.Run, and no loading overlay is shown.
        /// Exceptions from the worker surface at the await and reach the handlers below.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() =>
                {
                    string currentProxyType = _clientService.GetProxyType();
                    // Any other value, including NexoProxy, null or an empty string, sets
                    // isEnableForNexo to true.
                    if (currentProxyType == "BlidosProxy" || currentProxyType == "BaselinkerProxy")
                    {
                        isEnableForNexo = false;
                    }
                    else
                    {
                        isEnableForNexo = true;
                    }
                });
            }
            catch (TimeoutException)
            {
                // Timeouts and WebException share one message. Each handler posts its sound, alert
                // and page pop to the main thread without rethrowing.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            // Also reached after a handler has run, since none of them rethrow.
            base.ViewIsAppearing(sender, e);
        }
    }
}
