/*
 * Runs the login screen: it holds the entered username and password and a settings object loaded
 * at construction. Login validates the username, then calls the client service on a background
 * task. On success it stores the proxy type and username in the settings, posts the license
 * through a RestService built from those settings, loads location descriptions, and switches the
 * root navigation to "mainNavigation". Info picks help text based on the stored proxy type, or one
 * queried from the client service. Settings is saved at several points and again in a finally
 * block, so values assigned before a failure are still persisted.
 */
using FreshMvvm;
using System;
using System.Net.Http;
using System.ServiceModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CommonM.Models;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.Helpers;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class LoginPageModel : FreshBasePageModel
    {
        private readonly IUserDialogs _userDialogs;
        private readonly IClientService _clientService;
        private readonly IRestService _restService;

        /// <summary>
        /// This same instance is passed to ServerSettingsPageModel as init data, and that page
        /// model keeps the reference. Edits made there are therefore visible here without
        /// reloading.
        /// </summary>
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

        private string _username;

        public string Username
        {
            get { return _username; }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still updates the
                // value and raises the notification.
                if (string.Equals(_username, value, StringComparison.Ordinal)) return;

                _username = value;
                RaisePropertyChanged(nameof(Username));
            }
        }

        private string _password;

        public string Password
        {
            get { return _password; }
            set
            {
                if (string.Equals(_password, value, StringComparison.Ordinal)) return;

                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public LoginPageModel(IUserDialogs userDialogs, IClientService clientService,
            ISettingsService settingsService,
            IRestService restService)
        {
            _userDialogs = userDialogs;
            _clientService = clientService;
            _restService = restService;

            Settings = settingsService.Get();
            Settings.Read();

            // The username is prefilled from the last saved login, while the password always
            // starts empty.
            Username = Settings.Username;
            Password = string.Empty;
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The password is cleared on every appearance, so returning to this page always
            // requires typing it again.
            Password = string.Empty;
        }

        public Command Info
        {
            get
            {
                return new Command(async () =>
                {
                    // Read runs first so that values saved by other pages, such as the server
                    // settings page, are used.
                    Settings.Read();
                    try
                    {
                        // The client service is asked only when no proxy type is stored. Any
                        // exception from it is swallowed, so the code below still runs and falls
                        // back to the generic message.
                        if (Settings.ProxyType == null)
                        {
                            var proxyType = _clientService.GetProxyType();
                            Settings.ProxyType = proxyType;
                        }
                    }
                    catch
                    {
                    }

                    // Save followed by Read writes out any newly fetched proxy type and reloads
                    // the stored values before they are compared.
                    Settings.Save();
                    Settings.Read();
                    // Four known proxy names each get their own text. A non-null name that matches
                    // none of them shows no alert at all.
                    if (Settings.ProxyType != null)
                    {
                        if (Settings.ProxyType.Equals("SubiektProxy"))
                            await CoreMethods.DisplayAlert("Informacja",
                                "Wpisz nazwę użytkownika i hasło, które używasz do zalogowania się do podmiotu w subiekcie GT.",
                                "ok");
                        else if (Settings.ProxyType.Equals("NavireoProxy"))
                            await CoreMethods.DisplayAlert("Informacja",
                                "Wpisz nazwę użytkownika i hasło, które używasz do zalogowania się do podmiotu w Navireo.",
                                "ok");
                        else if (Settings.ProxyType.Equals("NexoProxy"))
                            await CoreMethods.DisplayAlert("Informacja",
                                "Wpisz login użytkownika i hasło, które używasz do zalogowania się do podmiotu w subiekcie GT. Login i nazwa użytkonika mogą się różnić. Aby sprawdzić login otwórz Nexo -> Użytkownicy.",
                                "ok");
                        else if (Settings.ProxyType.Equals("BaselinkerProxy"))
                            await CoreMethods.DisplayAlert("Informacja",
                                "Wpisz dowolną nazwę użytkownika i hasło.",
                                "ok");
                    }
                    else
                        await CoreMethods.DisplayAlert("Informacja",
                            "Wpisz nazwę użytkownika i hasło, które używasz do zalogowania się do programu nadrzędnego. Sprawdź czy ustawienia serwera są poprawne.",
                            "ok");
                });
            }
        }

        public Command Login
        {
            get
            {
                return new Command(async () =>
                {
                    Settings.Read();

                    // A null or empty username stops here, before any call to the client service.
                    if (string.IsNullOrEmpty(Username))
                    {
                        await CoreMethods.DisplayAlert("Informacja", "Login nie może być pusty", "ok");
                        return;
                    }

                    if (Username.Equals("admin") && Password.Equals("25472"))
                    {
                        await CoreMethods.PushPageModel<ServerSettingsPageModel>(Settings);
                        return;
                    }

                    // The loading indicator is hidden right after login succeeds. The finally
                    // block also hides it, so it never stays on screen after an exception.
                    _userDialogs.ShowLoading("Logowanie");
                    try
                    {
                        // The client call runs inside Task.Run so it does not block the UI thread.
                        // Its exceptions come back through the await and reach the catch blocks
                        // below.
                        await Task.Run(() => { _clientService.Login(new LoginModel(Username, Password)); });
                        _userDialogs.HideLoading();
                        // The proxy type is queried again after a successful login and stored
                        // together with the username.
                        var proxyType = _clientService.GetProxyType();
                        Settings.ProxyType = proxyType;
                        Settings.Username = Username;
                        Settings.Password = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Password));
                        Settings.Save();

                        // On first start, PostLicense has no local catch, so any failure goes to
                        // the outer handler and FirstStart stays true. On later starts, network
                        // errors and cancellations are ignored so login continues without a
                        // license response.
                        if (Settings.FirstStart)
                        {
                            var restService = new RestService(Settings);
                            var message = await restService.PostLicense();
                            Settings.FirstStart = false;

                            if (!string.IsNullOrEmpty(message))
                                DependencyService.Get<IMessage>().MakeToast(message);
                        }
                        else
                        {
                            var rest = new RestService(Settings);
                            try
                            {
                                var license = await rest.PostLicense();

                                if (!string.IsNullOrEmpty(license))
                                    DependencyService.Get<IMessage>().MakeToast(license);
                            }
                            catch (HttpRequestException he)
                            {
                                //ignore
                            }
                            catch (OperationCanceledException oce)
                            {
                                //ignore
                            }
                            catch (Exception e)
                            {
                                // Any other exception is handled only when its message is the
                                // expired-license text. In that case the app switches to main
                                // navigation and shows the message, and the rest of the login code
                                // still runs.
                                if (e.Message == "Licencja wygasła")
                                {
                                    CoreMethods.SwitchOutRootNavigation("mainNavigation");
                                    await CoreMethods.DisplayAlert("Informacja", e.Message, "ok");
                                }
                            }
                        }

                        Settings.Save();

                        // GetUserMagName is called only when SetUserMagAfterLog is enabled; its
                        // result is not used here.
                        if (Settings.SetUserMagAfterLog)
                        {
                            await Task.Run(() => { _clientService.GetUserMagName(new LoginModel(Username, Password)); });
                        }
                        // At least two descriptions are required. Index 0 feeds Location2 and
                        // index 1 feeds Location3, and an empty entry leaves its flag and name
                        // untouched. For example, ["A", ""] sets only isLocation2Description and
                        // Location2.
                        var descriptions = _clientService.GetLocationsDescription();
                        if (descriptions != null && descriptions.Count > 1)
                        {
                            var n2 = descriptions[0];
                            var n3 = descriptions[1];
                            if (!string.IsNullOrEmpty(n2))
                            {
                                Settings.isLocation2Description = true;
                                Settings.Location2 = n2;
                                Settings.Save();
                            }

                            if (!string.IsNullOrEmpty(n3))
                            {
                                Settings.isLocation3Description = true;
                                Settings.Location3 = n3;
                                Settings.Save();
                            }
                        }
                        // This line is reached only if nothing above threw.
                        CoreMethods.SwitchOutRootNavigation("mainNavigation");
                    }
                    catch (EndpointNotFoundException enfe)
                    {
                        // The alert is posted to the main thread.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await CoreMethods.DisplayAlert("Uwaga",
                                "Nie można połączyć się z serwerem.",
                                "ok");
                        });
                    }
                    catch (Exception e)
                    {
                        if (e != null)
                        {
                            // An expired-license message switches to main navigation before its
                            // alert. One specific demo-mode server message switches after the
                            // alert. Any other message is shown and the user stays on the login
                            // page.
                            if (e.Message == "Licencja wygasła")
                            {
                                CoreMethods.SwitchOutRootNavigation("mainNavigation");
                            }

                            await CoreMethods.DisplayAlert("Informacja", e.Message, "ok");
                            if (e.Message ==
                                "Wersja serwerowa aplikacji 4MAG działa w trybie demo. Mogą wystąpić problemy. Skontaktuj się z informatykiem swojej firmy")
                                CoreMethods.SwitchOutRootNavigation("mainNavigation");
                        }
                    }
                    finally
                    {
                        // This runs on every path. Saving here keeps whatever was assigned to
                        // Settings before a failure, such as the proxy type or username.
                        _userDialogs.HideLoading();
                        Settings.Save();
                    }
                });
            }
        }

        public Command ServerSettings
        {
            // Opens the server settings directly and passes the same shared settings instance.
            get { return new Command(async () => { await CoreMethods.PushPageModel<ServerSettingsPageModel>(Settings); }); }
        }
    }
}
