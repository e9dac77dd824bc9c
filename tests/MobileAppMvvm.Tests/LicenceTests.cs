/*
 * Tests the licence page, help forms, news and the start-up licence check, reached by logging in
 * and using the sidebar. Licence activation is tried from a file chosen through
 * FilePicker.NextPick and also online. Every refusal must leave App.AppDetails.Demo true and no
 * Licence.key in the driver's files folder. The help tests check the reports recorded in
 * app.Web.Reports.
 */
using System.IO;
using System.Linq;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Pages.Popups;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class LicenceTests
    {
        /// <summary>
        /// Logs in, opens Licencja from the sidebar and returns the page model once the page with
        /// that title is shown.
        /// </summary>
        private static LicensePageModel OpenLicencePage(AppDriver app)
        {
            app.LogIn();
            app.OpenFromSidebar("Licencja");
            return app.Shows<LicensePageModel>("Licencja");
        }

        /// <summary>
        /// The tests check this file stays absent after refusals. One test writes a broken file
        /// here before login.
        /// </summary>
        private string LicenceFile(AppDriver app) => Path.Combine(app.Files, "Licence.key");

        /// <summary>
        /// Without a licence, the info line reports demo mode. The device id must be six groups of
        /// five upper-case hex characters and a last group of four, joined by hyphens. Copying it
        /// shows a toast and leaves exactly that id on the clipboard.
        /// </summary>
        [Fact]
        public void LicencePage_ShowsDemoAndTheDeviceId_AndCopiesIt()
        {
            var app = new AppDriver();
            var page = OpenLicencePage(app);

            Assert.Equal("Aplikacja działa w wersji demo", page.Info);
            Assert.Matches("^([0-9A-F]{5}-){6}[0-9A-F]{4}$", page.DeviceId);
            app.Execute(page.CopyDeviceId);
            app.WaitForLine("toast: Skopiowano do schowka");
            Assert.Equal(page.DeviceId, Clipboard.GetTextAsync().Result);
        }

        /// <summary>
        /// Queues a sandbox text file that is not a licence as the next pick, and the first choice
        /// is refused as invalid. The second choice reports that no file was chosen, so the queued
        /// pick serves one choice only. Both are answered Nie, and afterwards there is no licence
        /// file, demo stays on and no activation line is logged.
        /// </summary>
        [Fact]
        public void ActivateFromFile_RefusesABadFile_AndPickingNothingChangesNothing()
        {
            var app = new AppDriver();
            var page = OpenLicencePage(app);
            var bad = Path.Combine(AppDriver.Sandbox, "zly.key");
            File.WriteAllText(bad, "to nie jest licencja");

            app.Execute(page.ActivateLicense);
            var popup = app.Popup<LicensePopup>();
            FilePicker.NextPick = bad;
            app.Click(popup, "Wybierz plik licencji");
            app.Answer("Nieprawidłowy plik licencji", "Nie");
            app.Click(popup, "Wybierz plik licencji");
            app.Answer("Nie wybrano pliku licencji", "Nie");

            Assert.False(File.Exists(LicenceFile(app)));
            Assert.True(App.AppDetails.Demo);
            Assert.DoesNotContain(app.Lines, l => l.Contains("Aktywowano"));
        }

        /// <summary>
        /// The licence server's refusal repeats both typed values, the FvNumber text and the NIP.
        /// The app stays in demo with no licence file.
        /// </summary>
        [Fact]
        public void ActivateOnline_IsRefusedByTheLicenceServer()
        {
            var app = new AppDriver();
            var page = OpenLicencePage(app);
            app.Execute(page.ActivateLicense);
            app.Click(app.Popup<LicensePopup>(), "Aktywuj Online");
            var online = app.Popup<ActivateLicenseOnlinePopup>();

            app.Type(online, "FvNumber", "FV 12/2026");
            app.Type(online, "Nip", "5213000001");
            app.Click(online, "OK");

            app.Answer("Nie przyznano licencji: brak zamówienia dla faktury FV 12/2026 i NIP 5213000001", "Nie");
            Assert.True(App.AppDetails.Demo);
            Assert.False(File.Exists(LicenceFile(app)));
        }

        /// <summary>
        /// Removing the licence on a demo install gets the server's refusal, answered with ok.
        /// </summary>
        [Fact]
        public void Unregister_ShowsTheRefusalOfTheLicenceServer()
        {
            var app = new AppDriver();
            var page = OpenLicencePage(app);

            app.Execute(page.RemoveLicense);

            app.Answer("Licencja nie została wyrejestrowana", "ok");
        }

        /// <summary>
        /// Goes through the four buttons of the report popup, each opening a second popup with a
        /// form. The message, firm, e-mail and NIP fields are filled before sending, and the popup
        /// stack must be empty after each send. The web service then holds four reports whose
        /// message types follow button order. A fifth try with empty fields is refused and adds no
        /// report.
        /// </summary>
        [Fact]
        public void HelpForms_SendTheFilledFields_AndRefuseMissingOnes()
        {
            var app = new AppDriver();
            app.LogIn();
            app.OpenFromSidebar("Pomoc");
            var help = app.Shows<SupportPageModel>("Pomoc");
            var forms = new[] { ("Zgłaszam błąd", "error"), ("Zgłaszam uwagę", "message"), ("Proszę o wsparcie", "support"), ("Proszę o wersję aplikacji", "version") };

            foreach (var (button, type) in forms)
            {
                app.Execute(help.ReportNote);
                app.Click(app.Popup<ReportNotePopup>(), button);
                // A count of 2 means the chooser and the form are both on the stack, and Last() is
                // the form.
                app.WaitFor(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count == 2, "the form");
                var form = app.Run(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Last());
                app.Type(form, "MessageFromUser", "Treść " + type);
                app.Type(form, "FirmOfActivitiesFromUser", "Budmax");
                app.Type(form, "EmailOfActivitiesFromUser", "biuro@budmax.example");
                app.Type(form, "NipOfActivitiesFromUser", "5213000001");
                app.Click(form, "Wyślij");
                app.WaitForLine($"({type}) zostało przyjęte");
                Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.PopupStack);
            }
            // Reports[2] is the third one, from the support button, whose text and app_ver are
            // checked next.
            Assert.Equal(new[] { "error", "message", "support", "version" }, app.Web.Reports.Select(r => r.message_type));
            Assert.Contains("Treść support", app.Web.Reports[2].user_message);
            Assert.Equal("1.0", app.Web.Reports[2].app_ver);

            app.Execute(help.ReportNote);
            app.Click(app.Popup<ReportNotePopup>(), "Zgłaszam błąd");
            app.WaitFor(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count == 2, "the form");
            app.Click(app.Run(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Last()), "Wyślij");
            app.Answer("Proszę uzupełnić wszystkie obowiązkowe pola", "Ok");
            Assert.Equal(4, app.Web.Reports.Count);
        }

        /// <summary>
        /// The news page lists the titles of the posts from the web service, in the service's
        /// order.
        /// </summary>
        [Fact]
        public void News_ListsThePostsOfTheWebService()
        {
            var app = new AppDriver();
            app.LogIn();
            app.OpenFromSidebar("Informacje");
            var news = app.Shows<PostListPageModel>("Informacje");

            app.WaitFor(() => news.Posts != null, "the posts");
            Assert.Equal(new[] { "Nowa wersja aplikacji", "Przerwa serwisowa" }, news.Posts.Select(p => p.title));
        }

        /// <summary>
        /// Logging in with no licence file reaches the start page with no error alert and stays in
        /// demo. A second AppDriver whose files hold a broken Licence.key shows the invalid-licence
        /// alert exactly once. App.AppDetails is static, so the last check reads the state left by
        /// that second app.
        /// </summary>
        [Fact]
        public void StartPage_StaysInDemoWithoutALicence_AndShowsABadLicenceOnce()
        {
            var app = new AppDriver();
            app.LogIn();
            app.WaitForLine("page shown: 4MAG (StartPage)");
            Assert.DoesNotContain(app.Lines, l => l.StartsWith("alert: Błąd"));
            Assert.True(App.AppDetails.Demo);

            var bad = new AppDriver();
            File.WriteAllText(LicenceFile(bad), "zepsuty plik");
            bad.LogIn();
            bad.Answer("Nieprawidłowy plik licencji", "ok");
            Assert.Single(bad.Lines, l => l.StartsWith("alert: Błąd"));
            Assert.True(App.AppDetails.Demo);
        }
    }
}
