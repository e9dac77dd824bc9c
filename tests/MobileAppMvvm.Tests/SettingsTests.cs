/*
 * Checks the settings pages against the stored AppSettings.json and the app's behaviour
 * afterwards. The pages covered are the application settings (sorting and stock filtering), the
 * Bluetooth mobile printer, and user permissions behind the admin password. Each test opens a page
 * through the sidebar, changes page model values inside app.Run, saves and answers the
 * confirmation. It then looks for exact JSON fragments in the file.
 */
using System.IO;
using System.Linq;
using CommonM.Models;
using MobileAppMvvm.Models;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Pages.Popups;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// The assertions match compact JSON such as "SortArticlesBy":1, so any spacing in the
        /// written file would fail them.
        /// </summary>
        private static string SettingsFile(AppDriver app) => File.ReadAllText(Path.Combine(app.Files, "AppSettings.json"));

        private static ApplicationSettingsPageModel OpenApplicationSettings(AppDriver app)
        {
            app.OpenFromSidebar("Ustawienia");
            app.Execute(app.Shows<SettingsPageModel>("Ustawienia").ShowApplicationSettings);
            var page = app.PageModel<ApplicationSettingsPageModel>();
            // The page first asks the server for the proxy type, which rereads the settings file.
            System.Threading.Thread.Sleep(1000);
            return page;
        }

        private static void Bluetooth(string content)
        {
            // Writes device/bluetooth.txt under AppDriver.Sandbox, creating the folder first; the
            // tests pass one name;address pair per line, or off to have Bluetooth reported as
            // switched off.
            var devices = Path.Combine(AppDriver.Sandbox, "device");
            Directory.CreateDirectory(devices);
            File.WriteAllText(Path.Combine(devices, "bluetooth.txt"), content);
        }

        [Fact]
        public void ApplicationSettings_ShowTheStoredValues_AndTheAppFollowsTheSavedOnes()
        {
            var app = new AppDriver();
            app.LogIn();
            var page = OpenApplicationSettings(app);
            // Defaults before any change: sort by Symbol, list only stock above zero, and sum
            // scans into one line.
            Assert.Equal((int)SortArticles.Symbol, page.SelectedIndex);
            Assert.True(page.Settings.ShowStockBiggerThanZero);
            Assert.True(page.Settings.SumArticlesToOnePosition);

            app.Run(() =>
            {
                page.SelectedIndex = (int)SortArticles.Name;
                page.SelectedDocItemIndex = 1;
                page.Settings.ShowStockBiggerThanZero = false;
            });
            app.Execute(page.SaveSettings);
            app.Answer("Zapisano", "Ok");
            // SortArticles.Name is expected to be stored as 1, the same value as the document item
            // sort index set above.
            Assert.Contains("\"SortArticlesBy\":1", SettingsFile(app));
            Assert.Contains("\"SortDocItemsBy\":1", SettingsFile(app));
            Assert.Contains("\"ShowStockBiggerThanZero\":false", SettingsFile(app));

            app.Back();
            // After syncing, all twelve articles are listed, the empty-stock one too, because the
            // stock filter is off, and sorting by name puts the expected name first.
            app.SyncArticlesAndContractors();
            app.Execute(app.PageModel<StartPageModel>().ShowArticleList);
            var list = app.PageModel<ArticleListPageModel>();
            app.WaitFor(() => list.Items != null && list.Items.Count() == 12, "all twelve articles, the empty one too");
            Assert.Equal("Farba biała 10 l", list.Items.First().Name);
        }

        [Fact]
        public void MobilePrinter_IsChosenFromThePairedDevices_Deleted_OrRefusedWithBluetoothOff()
        {
            var app = new AppDriver();
            Bluetooth("Zebra ZQ;00:11:22:33:44:55\nTelefon;66:77:88:99:AA:BB\n");
            app.LogIn();
            var page = OpenApplicationSettings(app);

            // Turning the mobile printer on lists the two devices from the file; choosing one and
            // saving stores its address and UseMobilePrinter true.
            app.Execute(page.MobileToggled, true);
            app.WaitFor(() => page.MobilePrinters.Count == 2, "the paired devices");
            app.Run(() => page.SelectedPrinter = page.MobilePrinters.Single(p => p.Name == "Zebra ZQ"));
            app.Execute(page.SaveSettings);
            app.Answer("Zapisano", "Ok");
            Assert.Contains("\"MobilePrinterMacAddress\":\"00:11:22:33:44:55\"", SettingsFile(app));
            Assert.Contains("\"UseMobilePrinter\":true", SettingsFile(app));

            var settings = app.Shows<SettingsPageModel>("Ustawienia");
            app.Execute(settings.ShowApplicationSettings);
            page = app.PageModel<ApplicationSettingsPageModel>();
            // As in OpenApplicationSettings: the proxy type's request rereads the settings file first.
            System.Threading.Thread.Sleep(1000);
            // Deleting the printer and saving stores an empty name and UseMobilePrinter false.
            app.Execute(page.DeleteSelectedPrinter);
            app.Execute(page.SaveSettings);
            app.Answer("Zapisano", "Ok");
            Assert.Contains("\"MobilePrinterName\":\"\"", SettingsFile(app));
            Assert.Contains("\"UseMobilePrinter\":false", SettingsFile(app));

            // With the file saying off, turning the printer on is refused with a request to enable
            // Bluetooth.
            Bluetooth("off");
            app.Execute(settings.ShowApplicationSettings);
            page = app.PageModel<ApplicationSettingsPageModel>();
            app.Execute(page.MobileToggled, true);
            app.Answer("Proszę włączyć bluetooth", "ok");
        }

        [Fact]
        public void UserPermissions_NeedTheAdminPassword_AndThePagesFollowThem()
        {
            var app = new AppDriver();
            app.LogIn();
            app.OpenFromSidebar("Ustawienia");
            var settings = app.Shows<SettingsPageModel>("Ustawienia");

            app.Execute(settings.ShowUserPermissionSettings);
            var popup = app.Popup<AdminPasswordPopup>();
            // A wrong password is refused and the permissions page stays closed; the accepted
            // password opens it.
            app.Type(popup, "Password", "zgaduje");
            app.Click(popup, "OK");
            app.Answer("Podano nieprawidłowe hasło", "ok");

            app.Execute(settings.ShowUserPermissionSettings);
            popup = app.Popup<AdminPasswordPopup>();
            app.Type(popup, "Password", "admin123");
            app.Click(popup, "OK");
            var permissions = app.PageModel<UserPermissionSettingsPageModel>();
            // The page first asks the server for the proxy type, which rereads the settings file.
            System.Threading.Thread.Sleep(1000);
            // Switching UPS_CanAddNewPZ off is saved and then blocks the PZ list from the start
            // page.
            app.Run(() => permissions.Settings.UPS_CanAddNewPZ = false);
            app.Execute(permissions.SaveSettings);
            app.Answer("Zapisano", "Ok");
            Assert.Contains("\"UPS_CanAddNewPZ\":false", SettingsFile(app));

            app.Back();
            app.Execute(app.PageModel<StartPageModel>().ShowDocuments);
            app.Execute(app.Shows<DocumentsPageModel>("Dokumenty").ShowDocumentList, DocumentType.PZ);
            app.Answer("Nie masz uprawnień do tworzenia PZ", "Ok");
        }
    }
}
