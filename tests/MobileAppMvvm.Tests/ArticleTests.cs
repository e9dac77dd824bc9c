/*
 * Drives the app through its article screens end to end. Each test builds an AppDriver and gets a
 * loaded list from OpenArticles, then acts on page models and checks the list, the fake server's
 * data and the local ArticlesContext database. The helpers share one pattern: record how many
 * lines app.Lines holds, act, then wait for a later line such as "loading hidden", so a wait never
 * matches output from before the action. Search and Edit build on Symbols and Reloaded. Settings,
 * Scan, Shown and Klej come in statically from DocumentTests.
 */
using System.IO;
using System.Linq;
using CommonM.Models;
using MobileAppMvvm.DAL;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Pages;
using MobileAppMvvm.Pages.Popups;
using Xamarin.Forms;
using Xunit;
using ZXing.Net.Mobile.Forms;
using static MobileAppMvvm.Tests.DocumentTests;

namespace MobileAppMvvm.Tests
{
    public class ArticleTests
    {
        /// <summary>
        /// Returns the article list only once its Items holds at least one article, so callers can
        /// read list.Items at once. Settings are applied before LogIn, so the first sync and the
        /// list already follow them.
        /// </summary>
        private static ArticleListPageModel OpenArticles(AppDriver app, System.Action<Models.AppSettings> settings = null)
        {
            // A null action leaves the stored settings unchanged.
            if (settings != null)
                Settings(app, settings);
            app.LogIn();
            app.SyncArticlesAndContractors();
            app.Execute(app.PageModel<StartPageModel>().ShowArticleList);
            var list = app.PageModel<ArticleListPageModel>();
            app.WaitFor(() => list.Items != null && list.Items.Any(), "the articles");
            return list;
        }

        /// <summary>The list's rows: a lazy query, read again while no search runs on the database.</summary>
        private static string[] Symbols(ArticleListPageModel list)
        {
            // Null from a failed read differs from an empty array: Search compares through ?. and
            // == true, so null never counts as a match. An empty array does match a search that
            // expects no rows, as for "g" and "gr" below.
            try { return list.Items?.Select(a => a.Symbol).ToArray() ?? new string[0]; }
            catch (System.InvalidOperationException) { return null; }
        }

        /// <summary>Types the search and waits until its query has replaced the list (every search sets a new Items).</summary>
        private static void Search(AppDriver app, ArticleListPageModel list, string text, params string[] expected)
        {
            // The old Items reference is kept so the first wait can tell a fresh query from the
            // previous one; without it, a search whose rows equal the last result would pass on
            // stale data.
            var before = app.Run(() => list.Items);
            app.Run(() => list.Barcode = text);
            app.WaitFor(() => !ReferenceEquals(list.Items, before), "the search for " + text);
            // With no expected symbols this waits for an empty list, which is how a search without
            // hits is checked.
            app.WaitFor(() => Symbols(list)?.SequenceEqual(expected) == true, "the articles " + string.Join(",", expected) + " for " + text);
        }

        /// <summary>The list, once it has appeared again after this line and reloaded its articles.</summary>
        private static ArticleListPageModel Reloaded(AppDriver app, int line)
        {
            // Lines before the given index are dropped, then lines up to the list page being shown
            // again; only a "loading hidden" after that counts, so a load finishing on the detail
            // page does not end the wait.
            app.WaitFor(() => app.Lines.Skip(line).SkipWhile(l => !l.StartsWith("page shown: Lista towarów")).Contains("loading hidden"), "the list reloaded");
            return app.PageModel<ArticleListPageModel>();
        }

        /// <summary>Opens the article of the list, changes it and saves it; the list appears again.</summary>
        private static ArticleListPageModel Edit(AppDriver app, ArticleListPageModel list, string symbol, System.Action<ArticleDetailPageModel> change)
        {
            // Counted before the tap so that both the groups wait and Reloaded look only at output
            // from this edit.
            var line = app.Lines.Length;
            app.Execute(list.ItemTapped, list.Items.Single(a => a.Symbol == symbol));
            var page = app.PageModel<ArticleDetailPageModel>();
            // Fields are changed only after the page shows its four groups and a load has finished
            // since the tap.
            app.WaitFor(() => page.Groups.Count == 4 && app.Lines.Skip(line).Contains("loading hidden"), "the groups");
            app.Run(() => { });
            app.Run(() => change(page));
            app.Execute(page.SaveSettings);
            app.Answer("Zapisano", "Ok");
            // The reload is looked for from the line recorded before the tap, after the saved
            // alert has been answered.
            return Reloaded(app, line);
        }

        [Fact]
        public void ArticleList_IsSortedAndSearchedByEveryField_AndHidesEmptyStock()
        {
            var app = new AppDriver();
            // With sorting by name, "Farba biała 10 l" comes first. Empty stock is shown here, so
            // every article can be found by the searches below.
            var list = OpenArticles(app, s => { s.SortArticlesBy = Models.SortArticles.Name; s.SyncOptionalDeliveryCode = true; s.ShowStockBiggerThanZero = false; });
            Assert.Equal("Farba biała 10 l", list.Items.First().Name);

            // Each search below must return exactly one symbol, so a code that matched several
            // articles would fail the test.
            Search(app, list, "5901234000024", "SRUBA-M6");
            Search(app, list, "pianka", "PIANKA-750");
            Search(app, list, "DST-PEDZEL", "PEDZEL-50");
            Search(app, list, "A-12", "GRUNT-5");
            Search(app, list, "2000000000015", "KLEJ-01");

            app.Back();
            // Only stock above zero, a list hidden until typing, and a minimum of two characters;
            // "a-1" then expects two articles, while "g" (one character) and "gr" both expect
            // none.
            Settings(app, s => { s.ShowStockBiggerThanZero = true; s.ArticlesListVisible = false; s.QuantityCharToSearchArticle = 2; });
            app.Execute(app.PageModel<StartPageModel>().ShowArticleList);
            list = app.PageModel<ArticleListPageModel>();
            Search(app, list, "a-1", "KOLEK-8", "MASKA-FFP2");
            Search(app, list, "g");
            Search(app, list, "gr");
        }

        [Fact]
        public void Camera_FillsTheSearch_AndStocksAreRefreshedFromTheServer()
        {
            var app = new AppDriver();
            var list = OpenArticles(app);

            app.Execute(list.OpenScanner);
            app.PageModel<ScannerPageModel>();
            // The camera reports FARBA-B's code and the list narrows to that single article, as if
            // the code had been typed.
            app.Run(() => ZXingScannerView.Camera.Show("5901234000031"));
            app.WaitFor(() => Symbols(list)?.SequenceEqual(new[] { "FARBA-B" }) == true, "the scanned article");

            // The server's stock is changed to 5, and after the refresh the new value must appear
            // in a fresh ArticlesContext read of the local database.
            app.Run(() => app.Server.Data.Articles.Single(a => a.Symbol == "FARBA-B").Stocks["MAG"] = 5);
            app.Execute(list.RefreshArticles);
            app.WaitForLine("toast: Zaktualizowano stany magazynowe");
            using (var articles = new ArticlesContext())
                Assert.Equal(5, articles.Articles.Single(a => a.Symbol == "FARBA-B").Stock);

            // Without the server the refresh says what failed instead of the toast.
            app.StopServer();
            // Only lines after this count are checked, so the toast from the successful refresh
            // above does not break the assertion.
            var line = app.Lines.Length;
            app.Execute(list.RefreshArticles);
            app.Answer("Błąd", "Ok");
            Assert.DoesNotContain(app.Lines.Skip(line), l => l.StartsWith("toast:"));
        }

        [Fact]
        public void EditArticle_ChangesTheServerAndTheLocalDatabase_OnlyWithThePermission()
        {
            var app = new AppDriver();
            var list = OpenArticles(app, s => s.SyncOptionalDeliveryCode = true);

            // Index 3 comes back on the server as GroupId "4", as the tuple assertion below
            // checks.
            list = Edit(app, list, "TASMA-50", page =>
            {
                page.Name = "Taśma pakowa 48 mm";
                page.Barcode = "5901234000154";
                page.Index = 3;
                page.Location = "C-01";
            });

            var stored = app.Server.Data.Articles.Single(a => a.Symbol == "TASMA-50");
            Assert.Equal(("Taśma pakowa 48 mm", "5901234000154", "C-01", "4"), (stored.Name, stored.PrimaryBarcode, stored.Location, stored.GroupId));
            using (var articles = new ArticlesContext())
            {
                var local = articles.Articles.Single(a => a.Symbol == "TASMA-50");
                // SupplierSymbol and UnitOfMeasure were not touched by the edit and must survive
                // it in the local row.
                Assert.Equal(("Taśma pakowa 48 mm", "DST-TASMA-50", "szt"), (local.Name, local.SupplierSymbol, local.UnitOfMeasure));
            }
            // The edit left an extra barcode without a value and fields without one: the search, and a scan below, still work.
            // Two edits that give KOLEK-8 the same extra barcode store it once, so a scan of it finds the article.
            for (var edit = 0; edit < 2; edit++)
                list = Edit(app, list, "KOLEK-8", page => page.OptionalBarcode = "2000000000039");
            Search(app, list, "KOLEK", "KOLEK-8");
            Search(app, list, "pakowa 48", "TASMA-50");
            Search(app, list, "DST-TASMA", "TASMA-50");

            // With ShowDetails on and UPS_CanEditArticle off, tapping an article gives the
            // permission alert instead of the detail page.
            Settings(app, s => { s.UPS_CanEditArticle = false; s.ShowDetails = true; });
            list = app.PageModel<ArticleListPageModel>();
            app.Execute(list.ItemTapped, list.Items.First());
            app.Answer("Nie masz uprawnień do edycji towarów i drukowania etykiet", "ok");

            // A scan finds an article by its own barcode and by its extra barcode.
            app.Back();
            app.Execute(app.PageModel<StartPageModel>().ShowDocuments);
            app.Execute(app.Shows<DocumentsPageModel>("Dokumenty").ShowDocumentList, DocumentType.INW);
            // The count is taken before creating the INW document, so the wait only matches a load
            // that follows the document page appearing.
            var line = app.Lines.Length;
            app.Execute(app.PageModel<DocumentListPageModel>().CreateDocument);
            var document = app.PageModel<DocumentDetailPageModel>();
            app.WaitFor(() => app.Lines.Skip(line).SkipWhile(l => !l.Contains("(DocumentDetailPage)")).Contains("loading hidden"), "the new document loaded");
            // Each pair is a scanned code and what Shown(document) must list afterwards. Klej
            // gives 1. "2000000000015", which the first test's search tied to KLEJ-01, raises that
            // to 2. KOLEK-8's extra barcode then adds a second entry of 1, even though that
            // barcode was saved twice.
            foreach (var (code, shown) in new[] { (Klej, new[] { 1m }), ("2000000000015", new[] { 2m }), ("2000000000039", new[] { 1m, 2m }) })
            {
                Scan(app, document, code);
                app.Click(app.Popup<ArticleDetails>(), "OK");
                app.WaitFor(() => Shown(document).SequenceEqual(shown), "the scan of " + code + " on its line");
            }
        }

        [Fact]
        public void CreateArticle_AddsItOnTheServerAndLocally_AndAnUnknownCodeStartsIt()
        {
            var app = new AppDriver();
            var list = OpenArticles(app, s => s.ShowStockBiggerThanZero = false);

            // Recorded before AddArticle so Reloaded later ignores output from before the new
            // article page.
            var line = app.Lines.Length;
            app.Execute(list.AddArticle);
            var page = app.PageModel<ArticleDetailPageModel>();
            // The server's refusal is shown with its reason, and the page stays open to correct it.
            app.Run(() => { page.Symbol = "KLEJ-01"; page.Name = "Lina 10 m"; page.Barcode = "5901234000147"; page.Index = 3; });
            app.Execute(page.SaveSettings);
            app.Answer("Wystąpił błąd podczas dodawania artykułu. Towar o symbolu KLEJ-01 już istnieje", "Ok");
            // Only the symbol is corrected; the name, barcode and index typed before are kept for
            // the second save.
            app.Run(() => page.Symbol = "LINA-10");
            app.Execute(page.SaveSettings);
            app.Answer("Zapisano", "Ok");
            Assert.Equal("Lina 10 m", app.Server.Data.Articles.Single(a => a.Symbol == "LINA-10").Name);
            using (var articles = new ArticlesContext())
                Assert.Equal("5901234000147", articles.Articles.Single(a => a.Symbol == "LINA-10").PrimaryBarcode);
            list = Reloaded(app, line);
            Search(app, list, "lina", "LINA-10");
            // Searching an older article checks that the reloaded list still holds the existing
            // articles, not only the new one.
            Search(app, list, "KOLEK", "KOLEK-8");

            app.Back();
            app.Execute(app.PageModel<StartPageModel>().ShowDocuments);
            app.Execute(app.Shows<DocumentsPageModel>("Dokumenty").ShowDocumentList, DocumentType.PW);
            app.Execute(app.PageModel<DocumentListPageModel>().CreateDocument);
            // A PW document without a contractor asks first; "Tak" opens the contractor list, and
            // tapping one opens the document.
            app.Answer("nie posiada przypisanego kontrahenta", "Tak");
            var contractors = app.PageModel<ContractorListPageModel>();
            app.WaitFor(() => contractors.Items != null && contractors.Items.Any(), "the contractors");
            app.Execute(contractors.ItemTapped, contractors.Items.First());
            var document = app.PageModel<DocumentDetailPageModel>();
            // A code that matches no article offers "Dodaj produkt", which opens the new article
            // page with that code already filled in.
            Scan(app, document, "5909999999993");
            app.Answer("Nie znaleziono towaru", "Dodaj produkt");
            Assert.Equal("5909999999993", app.PageModel<ArticleDetailPageModel>().Barcode);
        }

        [Fact]
        public void ArticlePage_ShowsOtherWarehousesStocks_AndThePicture()
        {
            var app = new AppDriver();
            var list = OpenArticles(app);
            app.Execute(list.ItemTapped, list.Items.Single(a => a.Symbol == "KLEJ-01"));
            var page = app.PageModel<ArticleDetailPageModel>();

            app.Execute(page.ShowStocks);
            var stocks = app.Popup<StocksListPopup>();
            // Stocks per warehouse, in order: MAG 10 and MAG2 1.
            Assert.Equal(new[] { ("MAG", 10m), ("MAG2", 1m) }, stocks.Items.Select(s => (s.WarehouseName, s.Stock)));
            app.WaitForLine("loading hidden");
            // Checks every line so far, so an error alert from any step up to here fails the test.
            Assert.DoesNotContain(app.Lines, l => l.StartsWith("alert: Błąd"));
            // The stocks popup is closed directly through PopupNavigation before the picture is
            // requested.
            app.Run(() => Rg.Plugins.Popup.Services.PopupNavigation.PopAsync());

            app.Execute(page.DownloadAndShowPicture);
            app.PageModel<ArticleImagePageModel>();
            app.WaitFor(() => ArticleImagePage.Image.Source is StreamImageSource, "the picture");
        }

        [Fact]
        public void PrintLabel_SendsTheServersLabelToThePairedPrinter_OrSaysWhatIsWrong()
        {
            var app = new AppDriver();
            var devices = Path.Combine(AppDriver.Sandbox, "device");
            Directory.CreateDirectory(devices);
            // The device file lists the paired printer as name;MAC, matching the printer name and
            // address set in the settings below.
            File.WriteAllText(Path.Combine(devices, "bluetooth.txt"), "Zebra ZQ;00:11:22:33:44:55\n");
            var list = OpenArticles(app, s => { s.UseMobilePrinter = true; s.MobilePrinterName = "Zebra ZQ"; s.MobilePrinterMacAddress = "00:11:22:33:44:55"; });
            var klej = list.Items.Single(a => a.Symbol == "KLEJ-01");

            app.Execute(list.ShowContextMenu, klej);
            app.Answer("1", "Drukuj etykietę");
            // The output file is named after the MAC with its colons removed: 00:11:22:33:44:55
            // becomes 001122334455.
            var printed = Path.Combine(devices, "printer-001122334455.txt");
            // ^FD…^FS wraps a field's data in ZPL, so the label must carry the article's name and,
            // below, its barcode.
            app.WaitFor(() => File.Exists(printed) && File.ReadAllText(printed).Contains("^FDKlej montażowy 300 ml^FS"), "the label at the printer");
            Assert.Contains("^FD5901234000017^FS", File.ReadAllText(printed));
            // The link is closed after each label, so the printer takes the next one.
            app.Execute(list.ShowContextMenu, klej);
            app.Answer("1", "Drukuj etykietę");
            // Split gives three parts when the name occurs twice, so the second label must be
            // appended after the first.
            app.WaitFor(() => File.ReadAllText(printed).Split("^FDKlej montażowy 300 ml^FS").Length == 3, "the second label at the printer");

            // No paired device has this MAC, so printing reports that the printer was not found.
            Settings(app, s => s.MobilePrinterMacAddress = "AA:BB:CC:DD:EE:FF");
            app.Execute(list.ShowContextMenu, klej);
            app.Answer("1", "Drukuj etykietę");
            app.Answer("Nie znaleziono drukarki.", "Ok");

            // Writing "off" to the device file produces the request to turn Bluetooth on.
            File.WriteAllText(Path.Combine(devices, "bluetooth.txt"), "off");
            app.Execute(list.ShowContextMenu, klej);
            app.Answer("1", "Drukuj etykietę");
            app.Answer("Proszę włączyć bluetooth", "ok");
        }
    }
}
