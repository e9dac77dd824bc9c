/*
 * Covers the login page and what it writes to AppSettings.json in the driver's files folder. It
 * tests address checks, a good login, refusals, the proxy-type hint, the service login and the
 * user's warehouse, then the main menu and sidebar. Some tests call PointAtServer with the
 * driver's port before typing a login; one uses a port from FreePort to get a refused connection.
 * Stored values are checked by finding serialized key and value text in the file.
 */
using System.IO;
using System.Linq;
using MobileAppMvvm.PageModels;
using Xamarin.Forms;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class LoginTests
    {
        /// <summary>
        /// Read again on each call, so each assert sees the file as it is at that point.
        /// </summary>
        private static string SettingsFile(AppDriver app) => File.ReadAllText(Path.Combine(app.Files, "AppSettings.json"));

        [Fact]
        public void ServerSettings_StoresAnIpAddress_AndRefusesMalformedOnes()
        {
            var app = new AppDriver();
            app.Execute(app.PageModel<LoginPageModel>().ServerSettings);
            var page = app.PageModel<ServerSettingsPageModel>();

            app.Run(() => { page.Settings.InternalServerAddress = "serwer 4mag"; page.Settings.ExternalServerAddress = "127.0.0.1"; });
            app.Execute(page.SaveSettings);
            app.Answer("Wewnętrzny adres serwera ma nieprawidłowy format.", "Ok");

            app.Run(() => { page.Settings.InternalServerAddress = "http://127.0.0.1"; page.Settings.ExternalServerAddress = "example.com"; });
            app.Execute(page.SaveSettings);
            app.Answer("Zewnętrzny adres serwera ma nieprawidłowy format.", "Ok");

            app.Run(() => { page.Settings.InternalServerAddress = "127.0.0.1"; page.Settings.ExternalServerAddress = "127.0.0.1"; page.Settings.ServerPort = 9123; page.Settings.Timeout = 7; });
            app.Execute(page.SaveSettings);
            app.Answer("Zapisano", "Ok");
            app.PageModel<LoginPageModel>();
            Assert.Contains("\"InternalServerAddress\":\"127.0.0.1\"", SettingsFile(app));
            Assert.Contains("\"ServerPort\":9123", SettingsFile(app));
            Assert.Contains("\"Timeout\":7", SettingsFile(app));
        }

        /// <summary>
        /// The default login stores username jan, the proxy type, the server address used and a
        /// Location2 value. It also shows a toast about the missing licence.
        /// </summary>
        [Fact]
        public void LogIn_WithGoodUser_StoresUserAndOpensStartPage()
        {
            var app = new AppDriver();

            app.LogIn();

            app.WaitForLine("page shown: 4MAG (StartPage)");
            Assert.Contains("\"Username\":\"jan\"", SettingsFile(app));
            Assert.Contains("\"ProxyType\":\"SubiektProxy\"", SettingsFile(app));
            Assert.Contains("\"CurrentServerAddress\":\"127.0.0.1\"", SettingsFile(app));
            Assert.Contains("\"Location2\":\"Regał\"", SettingsFile(app));
            Assert.Contains(app.Lines, l => l.StartsWith("toast: Brak licencji"));
        }

        /// <summary>
        /// A wrong password and an empty user each get their own message and leave the login page
        /// current. Then, pointed at a free port, the correct credentials fail with Connection
        /// refused.
        /// </summary>
        [Fact]
        public void LogIn_IsRefused_ForWrongPasswordEmptyUserAndUnreachableServer()
        {
            var app = new AppDriver();
            app.PointAtServer(app.ServerPort);

            app.TypeLogin("jan", "zle");
            app.Answer("Nieprawidłowa nazwa użytkownika lub hasło", "ok");
            app.TypeLogin("", "tajne1");
            app.Answer("Login nie może być pusty", "ok");
            app.PageModel<LoginPageModel>();

            app.PointAtServer(AppDriver.FreePort());
            app.TypeLogin("jan", "tajne1");
            // .NET's WCF client reports a refused connection as a CommunicationException, which
            // the page shows with its own text.
            app.Answer("Connection refused", "ok");
            Assert.IsType<LoginPageModel>(app.CurrentPage.BindingContext);
        }

        /// <summary>
        /// A failed login first sets the server address. The Info command then shows the hint text
        /// for the proxy type.
        /// </summary>
        [Fact]
        public void InfoHint_AsksTheServerForItsProxyType()
        {
            var app = new AppDriver();
            app.PointAtServer(app.ServerPort);
            app.TypeLogin("jan", "zle");
            app.Answer("Nieprawidłowa nazwa użytkownika lub hasło", "ok");

            app.Execute(app.PageModel<LoginPageModel>().Info);

            app.Answer("zalogowania się do podmiotu w subiekcie GT", "ok");
        }

        /// <summary>
        /// These service credentials open the server settings page instead of logging in.
        /// </summary>
        [Fact]
        public void ServiceLogin_OpensServerSettings()
        {
            var app = new AppDriver();

            app.TypeLogin("admin", "25472");

            app.Shows<ServerSettingsPageModel>("Ustawienia serwera");
        }

        /// <summary>
        /// SetUserMagAfterLog is saved before login through the extension method. Logging in as
        /// anna then stores MAG2 as MagName.
        /// </summary>
        [Fact]
        public void LogIn_WithSetWarehouseAfterLogin_StoresTheUsersWarehouse()
        {
            var app = new AppDriver();
            app.PointAtServer(app.ServerPort);
            var login = app.PageModel<LoginPageModel>();
            app.Run(() => { login.Settings.SetUserMagAfterLog = true; Helpers.ExtensionMethods.Save(login.Settings); });

            app.TypeLogin("anna", "tajne2");

            app.PageModel<StartPageModel>();
            Assert.Contains("\"MagName\":\"MAG2\"", SettingsFile(app));
        }

        /// <summary>
        /// From the start page, documents, articles and synchronization each open and are closed
        /// with Back. The sidebar, taken from the MasterDetailPage's master, then opens each page
        /// by its menu text, and Wyloguj returns to LoginPage.
        /// </summary>
        [Fact]
        public void MainMenu_OpensThePagesAndLogsOut()
        {
            var app = new AppDriver();
            var start = app.LogIn();

            app.Execute(start.ShowDocuments);
            app.Shows<DocumentsPageModel>("Dokumenty");
            app.Back();
            app.Execute(start.ShowArticleList);
            app.Shows<ArticleListPageModel>("Lista towarów");
            app.Back();
            app.Execute(start.ShowSynchronization);
            app.Shows<SynchronizationPageModel>("Synchronizacja");
            app.Back();

            var sidebar = app.Run(() => (SidebarPageModel)((MasterDetailPage)Application.Current.MainPage).Master.BindingContext);
            // Single fails the test if a menu text is missing or repeated.
            MenuItem Item(string text) => sidebar.Pages.Single(p => p.Text == text);
            app.Execute(sidebar.NavigatePage, Item("Ustawienia"));
            app.Shows<SettingsPageModel>("Ustawienia");
            app.Execute(sidebar.NavigatePage, Item("Licencja"));
            app.Shows<LicensePageModel>("Licencja");
            app.Execute(sidebar.NavigatePage, Item("Pomoc"));
            app.Shows<SupportPageModel>("Pomoc");
            app.Execute(sidebar.NavigatePage, Item("Informacje"));
            app.Shows<PostListPageModel>("Informacje");
            app.Execute(sidebar.NavigatePage, Item("Wyloguj"));
            app.Shows<LoginPageModel>("LoginPage");
        }
    }
}
