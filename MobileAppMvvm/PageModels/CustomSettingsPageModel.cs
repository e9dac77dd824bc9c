/*
 * Lets the user edit app settings received as init data and saves them. On save, every space is
 * removed from both server addresses, Settings.Save persists the result, and a confirmation alert
 * is awaited before the page is popped.
 */
namespace MobileAppMvvm.PageModels
{
    using MobileAppMvvm.Helpers;
    using MobileAppMvvm.Models;
    using Newtonsoft.Json;
    using Xamarin.Forms;
    using Xamarin.Essentials;
    using System;
    using FreshMvvm;

    public class CustomSettingsPageModel : FreshBasePageModel
    {
        private AppSettings settings;

        public AppSettings Settings
        {
            get { return settings; }
            set
            {
                if (object.Equals(settings, value))
                    return;
                settings = value;
                this.RaisePropertyChanged("Settings");
            }


        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // The as cast leaves Settings null when the init data is not an AppSettings.
            Settings = initData as AppSettings;

        }

        public Command SaveSettings
        {
            get
            {
                return new Command(async () =>
                {

                    // Removes every space, so "host :80" becomes "host:80".
                    Settings.InternalServerAddress = Settings.InternalServerAddress.Replace(" ", "");
                    Settings.ExternalServerAddress = Settings.ExternalServerAddress.Replace(" ", "");

                    Settings.Save();

                    await CoreMethods.DisplayAlert("Informacja", "Zapisano", "Ok");

                    await CoreMethods.PopPageModel(false, true);


                });
            }
        }
    }
}
