/*
 * Runs the synchronisation page's articles, contractors and orders actions against the test server
 * and checks the local EF Core stores afterwards. It also covers the sync settings, clearing local
 * documents, the error path with the server stopped, and the settings pages. Sync is the shared
 * step: it executes a command, waits for the end message logged after it and dismisses that
 * message. Settings changes go through app.ChangeSyncSettings before the page is opened again, so
 * the next sync uses them.
 */
using System.IO;
using System.Linq;
using CommonM.Models;
using Microsoft.EntityFrameworkCore;
using MobileAppMvvm.DAL;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Services.Interfaces;
using Xunit;

namespace MobileAppMvvm.Tests
{
    public class SynchronizationTests
    {
        /// <summary>
        /// Opens the page from the sidebar and returns its page model once the titled page is
        /// showing.
        /// </summary>
        private static SynchronizationPageModel OpenSynchronization(AppDriver app)
        {
            app.OpenFromSidebar("Synchronizacja");
            return app.Shows<SynchronizationPageModel>("Synchronizacja");
        }

        private static void Sync(AppDriver app, System.Windows.Input.ICommand command)
        {
            // Log length before the command, so an end message from an earlier sync cannot satisfy
            // the wait.
            var line = app.Lines.Length;
            app.Execute(command);
            app.WaitFor(() => app.Lines.Skip(line).Any(l => l.Contains("Synchronizacja zakończona")), "the end of the synchronisation");
            app.Answer("Synchronizacja zakończona", "Ok");
        }

        private static string SettingsFile(AppDriver app) => File.ReadAllText(Path.Combine(app.Files, "AppSettings.json"));

        private static string[] OrderIds()
        {
            using var orders = new OrdersContext();
            // Only documents with at least one item count, so an order stored without lines is
            // left out; ids are sorted for a stable comparison.
            return orders.Documents.Include(d => d.Items).Where(d => d.Items.Count > 0).Select(d => d.Id).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void Articles_AreDownloadedForTheFirstWarehouse()
        {
            var app = new AppDriver();
            app.LogIn();
            var page = OpenSynchronization(app);
            // After login, MAG, the first warehouse, is stored as the warehouse name, and the
            // articles are synced for it.
            Assert.Contains("\"MagName\":\"MAG\"", SettingsFile(app));

            Sync(app, page.ArticlesClicked);

            using var articles = new ArticlesContext();
            // Expected counts from the test server: 12 articles, KLEJ-01 with stock 10, 3 delivery
            // stock rows and 4 groups.
            Assert.Equal(12, articles.Articles.Count());
            Assert.Equal(10, articles.Articles.Single(a => a.Symbol == "KLEJ-01").Stock);
            Assert.Equal(3, articles.ArticleDeliveryStocks.Count());
            Assert.Equal(4, articles.ArticleGroup.Count());
            app.WaitFor(() => page.ArticlesButtonDescription.StartsWith("Ostatnia synchronizacja: "), "the time on the button");
        }

        [Fact]
        public void Contractors_AreDownloadedWithOrWithoutPersons()
        {
            var app = new AppDriver();
            app.LogIn();
            var page = OpenSynchronization(app);
            Sync(app, page.ContractorsClicked);
            using (var contractors = new ContractorsContext())
                Assert.Equal(3, contractors.Contractors.Include(c => c.Phones).Count());

            // With SyncContractorsWithPerson off, the next sync keeps only K1 and K3 of the three
            // contractors.
            app.ChangeSyncSettings(s => s.Settings.SyncContractorsWithPerson = false);
            page = OpenSynchronization(app);
            Sync(app, page.ContractorsClicked);
            using (var contractors = new ContractorsContext())
                Assert.Equal(new[] { "K1", "K3" }, contractors.Contractors.Select(c => c.Id).OrderBy(i => i).ToArray());
        }

        [Fact]
        public void Orders_OfTheEnabledTypesAreDownloaded_AndNoTypeDeletesNothing()
        {
            var app = new AppDriver();
            app.LogIn();
            var page = OpenSynchronization(app);

            Sync(app, page.OrdersClicked);
            Assert.Equal(new[] { "ZD 1/2026", "ZK 1/2026", "ZK 2/2026" }, OrderIds());

            // With both ZK and ZD off, the sync is refused with a message and the three stored
            // orders stay.
            app.ChangeSyncSettings(s => { s.Settings.SynchronizeZK = false; s.Settings.SynchronizeZD = false; });
            page = OpenSynchronization(app);
            app.Execute(page.OrdersClicked);
            app.Answer("Nie synchronizujesz żadnego typu dokumentów", "ok");
            Assert.Equal(3, OrderIds().Length);
        }

        [Fact]
        public void SyncSettings_ChooseWarehouseFlagAndTypes_ForTheNextOrderSync()
        {
            var app = new AppDriver();
            app.LogIn();

            app.ChangeSyncSettings(s =>
            {
                Assert.Equal(new[] { "MAG", "MAG2" }, s.MagList);
                Assert.Equal(new[] { "Centrala" }, s.BranchList);
                Assert.Equal(new[] { "Wszystkie", "Do kompletacji", "Pilne" }, s.FlagList);
                // Index 1 of MagList picks MAG2, and flag Id 2 is stored together with its name
                // from FlagList; the branch is stored as the only entry of BranchList.
                s.SelectedIndex = 1;
                s.Settings.DownloadDocumentWithFlag.Id = 2;
                s.Settings.SynchronizeZD = false;
            });
            Assert.Contains("\"MagName\":\"MAG2\"", SettingsFile(app));
            Assert.Contains("\"BranchName\":\"Centrala\"", SettingsFile(app));
            Assert.Contains("\"DownloadDocumentWithFlag\":{\"Id\":2,\"Name\":\"Pilne\"}", SettingsFile(app));

            // With MAG2, flag Id 2 and ZD off, the next sync yields a single ZK order.
            Sync(app, OpenSynchronization(app).OrdersClicked);
            Assert.Equal(new[] { "ZK 3/2026" }, OrderIds());
        }

        [Fact]
        public void ClearCompletions_RemovesTheLocalCopiesOnlyAfterYes()
        {
            var app = new AppDriver();
            app.LogIn();
            var page = OpenSynchronization(app);
            var documents = app.Run(() => FreshMvvm.FreshIOC.Container.Resolve<IDocumentService>());
            app.Run(() => documents.CreateDocument(DocumentType.PZ));

            // Answering Nie keeps the one PZ created above; Tak removes every stored document, and
            // no unhandled error may be logged meanwhile.
            app.Execute(page.RemoveCompletationClicked);
            app.Answer("Czy na pewno chcesz usunąć skompletowane pozycje?", "Nie");
            using (var context = new DocumentsContext())
                Assert.Equal(1, context.Documents.Count());

            app.Execute(page.RemoveCompletationClicked);
            app.Answer("Czy na pewno chcesz usunąć skompletowane pozycje?", "Tak");
            app.WaitFor(() => { using var context = new DocumentsContext(); return !context.Documents.Any(); }, "no documents");
            Assert.Empty(app.Lines.Where(l => l.StartsWith("unhandled")));
        }

        [Fact]
        public void Synchronisation_WithTheServerStopped_ShowsTheErrorAndTheAppGoesOn()
        {
            var app = new AppDriver();
            app.LogIn();
            var page = OpenSynchronization(app);
            // With the server stopped, the articles sync shows the connection error, the page
            // re-enables its buttons, and Back still reaches the start page.
            app.StopServer();

            app.Execute(page.ArticlesClicked);
            app.Answer("Connection refused", "Ok");
            app.WaitFor(() => page.IsButtonEnabled, "the buttons enabled again");
            app.Back();
            app.Shows<StartPageModel>("4MAG (StartPage)");
        }

        [Fact]
        public void SettingsPage_OpensItsSettingsPages()
        {
            var app = new AppDriver();
            app.LogIn();
            app.OpenFromSidebar("Ustawienia");
            var settings = app.Shows<SettingsPageModel>("Ustawienia");

            app.Execute(settings.ShowServerSettings);
            app.Shows<ServerSettingsPageModel>("Ustawienia serwera");
            app.Back();
            // The settings pages below reread the file while they load: this one comes first.
            app.Run(() => ((Pages.UserControls.BigButton.NavigationButton)app.CurrentPage.FindByName("CustomSetBtn")).Command.Execute(null));
            app.Shows<CustomSettingsPageModel>("Ustawienia własne");
            app.Run(() =>
            {
                // The page's entries are taken in page order. Both addresses carry spaces that
                // saving strips, so " local host" and "localhost " both become localhost.
                var addresses = AppDriver.Descendants(app.CurrentPage).OfType<Xamarin.Forms.Entry>().ToArray();
                addresses[0].Text = " local host";
                addresses[1].Text = "localhost ";
            });
            app.Toolbar("Zapisz");
            app.Answer("Zapisano", "Ok");
            app.PageModel<SettingsPageModel>();
            var stored = File.ReadAllText(Path.Combine(app.Files, "AppSettings.json"));
            Assert.Contains("\"InternalServerAddress\":\"localhost\"", stored);
            Assert.Contains("\"ExternalServerAddress\":\"localhost\"", stored);

            // The application and synchronisation settings pages must open from the settings page
            // too.
            app.Execute(settings.ShowApplicationSettings);
            app.PageModel<ApplicationSettingsPageModel>();
            app.Back();
            app.Execute(settings.ShowSynchronizationSettings);
            app.PageModel<SynchronizationSettingsPageModel>();

            // The next login reaches the server by the host name, given without a scheme.
            app.OpenFromSidebar("Wyloguj");
            app.Shows<LoginPageModel>("LoginPage");
            var line = app.Lines.Length;
            // The login is judged by the toast logged after it, and the app must end on the
            // synchronisation settings page.
            app.TypeLogin("jan", "tajne1");
            app.WaitFor(() => app.Lines.Skip(line).Any(l => l.StartsWith("toast: Brak licencji")), "the login");
            app.PageModel<SynchronizationSettingsPageModel>();
        }
    }
}
