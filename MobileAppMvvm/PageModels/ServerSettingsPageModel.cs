/*
 * Edits server connection settings on an AppSettings instance passed in as init data, so every
 * change applies to the caller's object. Init sets a default timeout of 30 when server settings
 * have never been saved. Four info commands show fixed explanatory alerts. SaveSettings strips
 * spaces from both addresses, validates them, marks the settings as saved, persists them, and pops
 * back.
 */
using System;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using System.Net;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class ServerSettingsPageModel : FreshBasePageModel
    {
        private AppSettings _settings;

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

        public override void Init(object initData)
        {
            base.Init(initData);

            // Callers must pass an AppSettings instance. Anything else makes Settings null, and
            // the next line then throws NullReferenceException.
            Settings = initData as AppSettings;

            // Only SaveSettings sets this flag. Until the first successful save, each Init resets
            // Timeout to 30, including a value edited earlier but never saved.
            if (!Settings.isAnySeveServerSettings)
            {
                Settings.Timeout = 30;
            }
        }

        /// <summary>
        /// This command and the three below only show fixed help text; none of them changes the
        /// settings.
        /// </summary>
        public Command infoWAS
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.DisplayAlert("Wewnętrzny adres serwera",
                        "Twój lokalny adres IP komputera, na którym jest zainstalowany serwer 4MAG. Można go znaleźć w '4MAG - mobilny magazyn konfigurator' w zakładce Konfiguracja -> Ustawienia sieciowe LUB na otworzyć wiersz poleceń Menu Strat -> CMD, wpisać ipconfig i odnaleźć IPv4 Address.",
                        "ok");
                });
            }
        }

        public Command infoZAS
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.DisplayAlert("Zewnętrzny adres serwera",
                        "Twój zewnętrzny adres IP komputera. Można go znaleźć, na komputerze z serwerem 4MAG, wpisując w przeglądarce https://www.minodor.com/ip.php lub 'moje IP' i wejść w podstronę.",
                        "ok");
                });
            }
        }

        public Command infoTCP
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.DisplayAlert("Port serwera",
                        "Port po którym łączy się aplikacja mobilna z aplikacją serwerową. Wpisujemy ten sam port, któy wpisaliśmy w '4MAG - mobilny magazyn konfigurator' w zakładce Konfiguracja -> Ustawienia sieciowe 'Port TCP'.",
                        "ok");
                });
            }
        }

        public Command infoTO
        {
            get
            {
                return new Command(async () =>
                {
                    await CoreMethods.DisplayAlert("Timeout",
                        "Czas jaki potrzebuje aplikacja aby połączyć się z serwerem 4MAG. Dla subiekta nexo zalecamy zwiększenie timeout.",
                        "ok");
                });
            }
        }

        public Command SaveSettings
        {
            get
            {
                return new Command(async () =>
                {
                    Settings.InternalServerAddress = Settings.InternalServerAddress.Replace(" ", "");
                    IPAddress ip;
                    if (!IPAddress.TryParse(Settings.InternalServerAddress, out ip) &&
                        !IsValidUrl(Settings.InternalServerAddress))
                    {
                        // On failure a sound plays and the alert is shown, and the command returns
                        // without saving anything.
                        DependencyService.Get<IAudio>().PlaySound();
                        var message = "Wewnętrzny adres serwera ma nieprawidłowy format.";
                        await CoreMethods.DisplayAlert("Uwaga", message, "Ok");
                        return;
                    }

                    Settings.ExternalServerAddress = Settings.ExternalServerAddress.Replace(" ", "");
                    if (!IPAddress.TryParse(Settings.ExternalServerAddress, out ip))
                    {
                        DependencyService.Get<IAudio>().PlaySound();
                        var message = "Zewnętrzny adres serwera ma nieprawidłowy format.";
                        await CoreMethods.DisplayAlert("Uwaga", message, "Ok");
                        return;
                    }

                    // The flag is set before Save so it is persisted along with the addresses.
                    // Later Init calls then stop forcing the timeout.
                    Settings.isAnySeveServerSettings = true;
                    Settings.Save();
                    await CoreMethods.DisplayAlert("Informacja", "Zapisano", "Ok");
                    // The page is popped only after the confirmation alert is dismissed.
                    await CoreMethods.PopPageModel(false,true);
                });
            }
        }

        public static bool IsValidUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return false;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uriResult))
                return uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps;
            return false;
        }
    }
}
