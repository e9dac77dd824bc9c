/*
 * Builds the side menu's six items and turns a tapped item into navigation. AppearItem reloads the
 * stored settings and copies the saved username into Login for display. NavigatePage picks a
 * target by the tapped item's Text, pushing a page model or, for "Wyloguj", swapping the root
 * navigation. It then closes the drawer in every case except "Wyloguj".
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class SidebarPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Backing field for Pages; assign through the property so bindings are notified.
        /// </summary>
        ObservableCollection<MenuItem> _pages;
        private AppSettings _appSettings;
        private string _login;

        public ObservableCollection<MenuItem> Pages
        {
            get => _pages;
            set
            {
                // Equals compares references here, so assigning the same collection instance
                // raises nothing; adding or removing items is reported by the ObservableCollection
                // itself.
                if (Equals(_pages, value)) return;
                _pages = value;
                RaisePropertyChanged(nameof(Pages));
            }
        }

        /// <summary>
        /// Looks up the platform IAppVersion on every read; the version string is not cached.
        /// </summary>
        public string AppVersion => DependencyService.Get<IAppVersion>().GetVersion();

        public string Login
        {
            get => _login;
            set
            {
                // Ordinal comparison, so only an exact character change raises PropertyChanged;
                // null to null counts as equal.
                if (string.Equals(_login, value, StringComparison.Ordinal)) return;
                _login = value;
                RaisePropertyChanged(nameof(Login));
            }
        }

        /// <summary>
        /// The AppSettings instance is kept so AppearItem can reread it each time the menu appears.
        /// </summary>
        public SidebarPageModel(AppSettings appSettings)
        {
            _appSettings = appSettings;
            // Each Text value doubles as the key NavigatePage switches on, so renaming a label
            // here means changing its matching case as well.
            Pages = new ObservableCollection<MenuItem>
            {
                new MenuItem
                {
                    Text = "Ustawienia",
                    Icon = "outline_settings_black_36"
                },
                new MenuItem
                {
                    Text = "Synchronizacja",
                    Icon = "outline_sync_black_36"
                },
                new MenuItem
                {
                    Text = "Licencja",
                    Icon = "outline_vpn_key_black_36"
                },
                new MenuItem
                {
                    Text = "Informacje",
                    Icon = "outline_info_black_36"
                },
                new MenuItem
                {
                    Text = "Pomoc",
                    Icon = "outline_help_outline_black_36"
                },
                new MenuItem
                {
                    Text = "Wyloguj",
                    Icon = "baseline_person_outline_black_36"
                },
            };
        }

        /// <summary>
        /// A new Command is built on each read of the property. The item argument is ignored.
        /// </summary>
        public Command<MenuItem> AppearItem => new Command<MenuItem>((item) =>
        {
            // Read runs before Username is taken, so Login shows the last saved value rather than
            // the one loaded when this model was built.
            _appSettings.Read();
            Login = _appSettings.Username;
        });

        public Command<MenuItem> NavigatePage
        {
            get { return new Command<MenuItem>(async item =>
            {
                // A Text with no matching case navigates nowhere, but the drawer is still closed
                // below.
                switch (item.Text)
                {
                    case "Ustawienia":
                        await CoreMethods.PushPageModel<SettingsPageModel>();
                        break;
                    case "Synchronizacja":
                        await CoreMethods.PushPageModel<SynchronizationPageModel>();
                        break;
                    case "Licencja":
                        await CoreMethods.PushPageModel<LicensePageModel>();
                        break;
                    case "Pomoc":
                        await CoreMethods.PushPageModel<SupportPageModel>();
                        break;
                    case "Wyloguj":
                        // Replaces the whole root navigation with the container registered as
                        // "loginNavigation" instead of pushing onto it, so back navigation cannot
                        // return to this menu; the call is not awaited.
                        CoreMethods.SwitchOutRootNavigation("loginNavigation");
                        break;
                    case "Informacje":
                        await CoreMethods.PushPageModel<PostListPageModel>();
                        break;
                }
                // After logout the main page has been swapped, so the cast is skipped. Otherwise
                // the first page on the navigation stack is taken to be the MasterDetailPage, and
                // clearing IsPresented closes the drawer once the push has finished.
                if (item.Text != "Wyloguj")
                    ((MasterDetailPage)Application.Current.MainPage.Navigation.NavigationStack.First()).IsPresented = false;

            }); }
        }
    }
}
