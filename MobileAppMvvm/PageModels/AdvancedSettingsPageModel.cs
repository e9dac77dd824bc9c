/*
 * Page model that gets an AppSettings object as navigation data and exposes it for binding. Its
 * save command persists the settings and then pops back to the previous page model.
 */
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using System;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class AdvancedSettingsPageModel : FreshMvvm.FreshBasePageModel
    {
        private AppSettings _appSettings;
        public AppSettings Settings
        {
            get => _appSettings;
            set 
            { 
                if (object.Equals(_appSettings, value))
                    return;

                _appSettings = value;
                RaisePropertyChanged();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // If the data is not an AppSettings, as yields null and Settings stays null.
            Settings = initData as AppSettings;
        }

        public Command SaveSettings =>
            new Command(async () => 
            {
                Settings.Save();
                await CoreMethods.PopPageModel(false, true);
            });
    }
}
