/*
 * Tests the order completion flow through AppDriver. OpenOrders opens the list of one document
 * type, Open taps an order and waits for its missing lines, Scan types a code and runs
 * BarcodeCompleted, and Missing sums what is still to pick for one symbol. Tests check that those
 * sums fall as articles are picked by scan, tap, camera or the article list. They then check what
 * the fake server received once orders are sent, realised or deleted.
 */
using System.Linq;
using CommonM.Models;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.ViewModel;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace MobileAppMvvm.Tests
{
    public class CompletionTests
    {
        /// <summary>
        /// Farba and Pedzel are the codes of FARBA-B and PEDZEL-50; the two others come from
        /// DocumentTests.
        /// </summary>
        private const string Klej = DocumentTests.Klej, Sruba = DocumentTests.Sruba, Farba = "5901234000031", Pedzel = "5901234000086";

        private static CompletionDetailPageModel Open(AppDriver app, CompletionListPageModel list, string id)
        {
            app.Execute(list.ItemTapped, list.Items.Single(d => d.Id == id));
            var page = app.PageModel<CompletionDetailPageModel>();
            // Waits until the order shows at least one missing line before returning the page.
            app.WaitFor(() => page.Items.Count > 0, "the missing lines");
            return page;
        }

        private static void Scan(AppDriver app, CompletionDetailPageModel page, string code)
        {
            app.Run(() => page.Barcode = code);
            app.Execute(page.BarcodeCompleted);
        }

        /// <summary>
        /// Sums over every line with the symbol, so 0 means that article is fully picked for the
        /// order.
        /// </summary>
        private static decimal Missing(CompletionDetailPageModel page, string symbol)
            => page.Items.Where(i => i.Article.Symbol == symbol).Sum(i => i.Quantity);

        [Fact]
        public void CompletionMenu_ListsTheSynchronisedOrdersOfEachType_OrSaysWhatIsMissing()
        {
            var app = new AppDriver();
            // ZK has two synchronised orders, while ZD and WZ_K each show exactly one, reached by
            // going back to the completion menu.
            var list = app.OpenOrders(DocumentType.ZK, s => s.SynchronizeWZ_K = true);
            Assert.Equal(new[] { "ZK 1/2026", "ZK 2/2026" }, list.Items.Select(d => d.Id).OrderBy(i => i));
            foreach (var (type, id) in new[] { (DocumentType.ZD, "ZD 1/2026"), (DocumentType.WZ_K, "WZ 7/2026") })
            {
                app.Back();
                app.Execute(app.PageModel<CompletionDocumentsPageModel>().ShowCompletionDocuments, type);
                var other = app.PageModel<CompletionListPageModel>();
                app.WaitFor(() => other.Items.Select(d => d.Id).SequenceEqual(new[] { id }), "the orders of " + type);
            }

            app.Back();
            app.Back();
            // After backing out to the settings, completion permission is removed, and the menu
            // then refuses to open.
            DocumentTests.Settings(app, s => s.UPS_CanCompletedDods = false);
            app.Back();
            app.Execute(app.PageModel<StartPageModel>().ShowDocuments);
            app.Execute(app.Shows<DocumentsPageModel>("Dokumenty").ShowCompletionDocuments);
            app.Answer("Nie masz uprawnień do kompletowania dokumentów", "Ok");
        }

        [Fact]
        public void RwAlone_BeforeTheFirstOrderSync_ListIsEmptyToASearch_AndItsSyncFetchesTheOrders()
        {
            var app = new AppDriver();
            var start = app.LogIn();
            // Only RW_K is synchronised, and no order sync has run yet.
            DocumentTests.Settings(app, s => { s.SynchronizeZK = false; s.SynchronizeZD = false; s.SynchronizeRW_K = true; });
            app.Execute(start.ShowDocuments);
            app.Execute(app.Shows<DocumentsPageModel>("Dokumenty").ShowCompletionDocuments);
            app.Execute(app.PageModel<CompletionDocumentsPageModel>().ShowCompletionDocuments, DocumentType.RW_K);
            var list = app.PageModel<CompletionListPageModel>();

            app.Run(() => list.Input = "RW");
            // The pause gives the typed search time to start, so the wait does not accept the
            // idle, empty list from before the input.
            System.Threading.Thread.Sleep(1000);
            app.WaitFor(() => !list.IsLoading && list.Items.Count == 0, "the empty search");
            app.Execute(list.SynchronizeOrders);
            app.Answer("Synchronizacja zakończona", "Ok");
            app.WaitFor(() => list.Items.Select(d => d.Id).SequenceEqual(new[] { "RW 4/2026" }), "the synchronised order");
        }

        [Fact]
        public void OrderList_SearchesSortsSelectsAndDeletesFromTheRowMenu()
        {
            var app = new AppDriver();
            var list = app.OpenOrders(DocumentType.ZK);

            // "2/" matches only ZK 2/2026; clearing the input brings back both orders.
            app.Run(() => list.Input = "2/");
            app.WaitFor(() => list.Items.Count == 1 && list.Items[0].Id == "ZK 2/2026", "the search");
            app.Run(() => list.Input = "");
            app.WaitFor(() => list.Items.Count == 2, "all orders");

            app.Execute(list.SortOrders);
            // Descending by name puts ZK 2/2026 first.
            app.Answer("Sortowanie", "Malejąco po nazwie");
            app.WaitFor(() => list.Items[0].Id == "ZK 2/2026", "the sort");

            app.Execute(list.SelectAll);
            Assert.Equal(2, list.SelectedIds.Count);
            app.Execute(list.CancelSelection);

            app.Execute(list.FilterOrders);
            var filter = app.Popup<DateFilterPopup>();
            // A range of the last ten days keeps only ZK 2/2026, so ZK 1/2026 is dated outside it.
            app.Run(() =>
            {
                ((Xamarin.Forms.DatePicker)filter.FindByName("StartingDate")).Date = System.DateTime.Today.AddDays(-10);
                ((Xamarin.Forms.DatePicker)filter.FindByName("EndingDate")).Date = System.DateTime.Today;
            });
            app.Click(filter, "OK");
            app.WaitFor(() => list.Items.Count == 1 && list.Items[0].Id == "ZK 2/2026", "the date filter");
            app.Execute(list.FilterOrders);
            app.Click(app.Popup<DateFilterPopup>(), "Wyczyść filtr");
            app.WaitFor(() => list.Items.Count == 2, "the filter cleared");

            app.Execute(list.SynchronizeOrders);
            app.Answer("Synchronizacja zakończona", "Ok");

            var page = Open(app, list, "ZK 1/2026");
            Scan(app, page, Klej);
            app.WaitFor(() => Missing(page, "KLEJ-01") == 1, "one glue picked");
            var line = app.Lines.Length;
            app.Back();
            // The line count taken before Back lets the wait match only the list's own reload
            // after leaving the order.
            app.WaitFor(() => app.Lines.Skip(line).Contains("loading hidden"), "the list reloaded");
            app.Execute(list.ShowContextMenu, list.Items.Single(d => d.Id == "ZK 1/2026"));
            app.Answer("ZK 1/2026", "Wyślij");
            app.Answer("Czy na pewno chcesz wysłać dokument?", "Tak");
            // Sending from the row menu must reach the server exactly once.
            app.WaitFor(() => app.Server.Received.Count == 1, "the order sent");

            app.Execute(list.ShowContextMenu, list.Items.Single(d => d.Id == "ZK 2/2026"));
            app.Answer("ZK 2/2026", "Usuń");
            app.Answer("Czy na pewno chcesz usunąć dokument?", "Tak");
            app.WaitFor(() => list.Items.All(d => d.Id != "ZK 2/2026"), "the order gone");

            // A cleared filter brings back no sent or deleted order.
            app.Execute(list.FilterOrders);
            app.Click(app.Popup<DateFilterPopup>(), "Wyczyść filtr");
            // Both orders are gone (one sent, one deleted), so a cleared filter gives an empty
            // list.
            app.WaitFor(() => list.Items.Count == 0, "the filter cleared");
        }

        [Fact]
        public void OpenOrder_HeldByAnotherUser_AsksBeforeTakingItOver()
        {
            var app = new AppDriver();
            var list = app.OpenOrders(DocumentType.ZK, s => s.UserDocumetLock = true);
            // The server already holds a lock on ZK 1/2026 for anna, so opening the order asks
            // before taking it over.
            app.Server.AddUserLockedDocument(new UserLockedDocument { Id = "ZK 1/2026", UserId = "anna" }, false);

            app.Execute(list.ItemTapped, list.Items.Single(d => d.Id == "ZK 1/2026"));
            app.Answer("Rozpoczęto kompletacje przez użytkownika: anna", "Tak");

            app.PageModel<CompletionDetailPageModel>();
            // A later lock attempt by another user now returns "jan", not anna, so the takeover
            // moved the lock.
            Assert.Equal("jan", app.Server.AddUserLockedDocument(new UserLockedDocument { Id = "ZK 1/2026", UserId = "x" }, false));
        }

        [Fact]
        public void Picking_ByScanning_TakesQuantitiesOff_RefusesOverPicking_AndFinishesAndSends()
        {
            var app = new AppDriver();
            var list = app.OpenOrders(DocumentType.ZK, s => s.RunSendAfterFullCompletion = true);
            var page = Open(app, list, "ZK 1/2026");

            // ZK 1/2026 needs two KLEJ-01: one scan leaves 1, a second leaves 0, and a third is
            // refused as over-picking.
            Scan(app, page, Klej);
            app.WaitFor(() => Missing(page, "KLEJ-01") == 1, "one glue picked");
            Scan(app, page, Klej);
            app.WaitFor(() => Missing(page, "KLEJ-01") == 0, "the glue picked");
            Scan(app, page, Klej);
            app.Answer("Towar już został skompletowany lub podałeś za dużą ilość do skompletowania", "ok");
            Scan(app, page, "0000000000000");
            app.Answer("Nie znaleziono towaru o podanym kodzie kreskowym", "Ok");

            // The P5_ prefix picks 5 screws in one scan. That finishes the order, and with
            // RunSendAfterFullCompletion on, it asks to send.
            Scan(app, page, "P5_" + Sruba);
            app.Answer("Czy na pewno chcesz wysłać dokument?", "Tak");
            Assert.True(page.IsEmpty);
            Assert.StartsWith("Kompletacja zakończona", page.EmptyListText);
            app.WaitFor(() => list.Items.All(d => d.Id != "ZK 1/2026"), "the order leaves the list");
            var sent = Assert.Single(app.Server.Received);
            // Ordered by PozycjaId, the sent quantities are 2 for the glue and 5 for the screws.
            Assert.Equal(new[] { 2m, 5m }, sent.Document.Items.OrderBy(i => i.PozycjaId).Select(i => i.Quantity));
        }

        [Fact]
        public void Picking_ByTapCameraAndArticleList_WithQuantityAndUndo()
        {
            var app = new AppDriver();
            var list = app.OpenOrders(DocumentType.ZK, s => s.UserCanCompletedItemTouchIn = true);
            var page = Open(app, list, "ZK 2/2026");

            // A bad quantity keeps the popup open to correct it; a tap proposes the missing quantity, fractions included.
            app.Execute(page.CompleteItem, page.Items.Single(i => i.Article.Symbol == "PEDZEL-50"));
            var details = app.Popup<ArticleDetails>();
            app.Type(details, "QuantityInput", "0");
            app.Click(details, "OK");
            app.Answer("Podano nieprawidłową ilość", "Ok");
            DocumentTests_ConfirmDetails(app, "0.5");
            app.WaitFor(() => Missing(page, "PEDZEL-50") == 1.5m, "half a brush picked");
            app.Execute(page.CompleteItem, page.Items.Single(i => i.Article.Symbol == "PEDZEL-50"));
            // The next popup proposes the 1.5 still missing; another 0.5 leaves 1.
            Assert.Equal(1.5m, app.Popup<ArticleDetails>().Model.Item2);
            DocumentTests_ConfirmDetails(app, "0.5");
            app.WaitFor(() => Missing(page, "PEDZEL-50") == 1, "the tapped line");

            app.Execute(page.OpenScanner);
            app.PageModel<ScannerPageModel>();
            // The camera scan picks the last brush, taking Missing from 1 to 0.
            app.Run(() => ZXingScannerView.Camera.Show(Pedzel));
            app.WaitFor(() => Missing(page, "PEDZEL-50") == 0, "the camera pick");

            app.Execute(page.Cancel);
            var undo = app.Popup<CancelScanningPopup>();
            // Undoing with the brush's code puts one back; closing the undo popup with Anuluj
            // undoes nothing, and a normal scan picks it again.
            app.Type(undo, "BarcodeInput", Pedzel);
            app.Click(undo, "OK");
            app.WaitFor(() => Missing(page, "PEDZEL-50") == 1, "the undone pick");
            app.Execute(page.Cancel);
            app.Click(app.Popup<CancelScanningPopup>(), "Anuluj");
            Scan(app, page, Pedzel);
            app.WaitFor(() => Missing(page, "PEDZEL-50") == 0, "a normal pick after Anuluj");

            // The quantity popup sets 1, then an article tapped in the list is picked with it,
            // taking FARBA-B to 0.
            app.Execute(page.Quantity);
            var quantity = app.Popup<QuantityPopup>();
            app.Type(quantity, "Quantity", "1");
            app.Click(quantity, "OK");
            app.Execute(page.Article);
            var articles = app.PageModel<ArticleListPageModel>();
            app.WaitFor(() => articles.Items != null && articles.Items.Any(), "the articles");
            app.Execute(articles.ItemTapped, articles.Items.Single(a => a.Symbol == "FARBA-B"));
            app.WaitFor(() => Missing(page, "FARBA-B") == 0, "the picked paint");

            app.Execute(page.ShowCompleted);
            var completed = app.Popup<CompletionListPopup>();
            app.Click(completed, "OK");
            app.Execute(page.SetComment);
            var comment = app.Popup<CommentPopup>();
            app.Type(comment, "Comment", "odbiór osobisty");
            app.Click(comment, "OK");
            // The comment must be stored on the document, read back through DocumentTests.Stored.
            app.WaitFor(() => DocumentTests.Stored(app, "ZK 2/2026").Comment == "odbiór osobisty", "the comment");
        }

        /// <summary>
        /// Types the quantity into the open ArticleDetails popup and confirms it with OK.
        /// </summary>
        private static void DocumentTests_ConfirmDetails(AppDriver app, string quantity)
        {
            var popup = app.Popup<ArticleDetails>();
            app.Type(popup, "QuantityInput", quantity);
            app.Click(popup, "OK");
        }

        [Fact]
        public void Send_RealisesTheOrderAsAsked_AndSendOnlyCompletedRefusesAPartialOne()
        {
            var app = new AppDriver();
            // ZD 1/2026 needs 10 paints; one scan leaves 9, so with SendOnlyAllCompletedDoc on,
            // realising as PZ is refused.
            var list = app.OpenOrders(DocumentType.ZD, s => s.SendOnlyAllCompletedDoc = true);
            var page = Open(app, list, "ZD 1/2026");
            Scan(app, page, Farba);
            app.WaitFor(() => Missing(page, "FARBA-B") == 9, "a paint picked");

            app.Toolbar("Zrealizuj jako PZ");
            app.Answer("Nie można wysłac nieskompletowanego dokumentu.", "ok");

            // The setting is turned off, and the order is reopened from the reloaded list so the
            // partial order can be sent.
            DocumentTests.Settings(app, s => s.SendOnlyAllCompletedDoc = false);
            var line = app.Lines.Length;
            app.Back();
            app.WaitFor(() => app.Lines.Skip(line).Contains("loading hidden"), "the list reloaded");
            page = Open(app, list, "ZD 1/2026");
            app.Toolbar("Zrealizuj jako PZ");
            app.Answer("Czy na pewno chcesz wysłać dokument?", "Tak");
            app.WaitFor(() => list.Items.Count == 0, "the order leaves the list");
            var sent = Assert.Single(app.Server.Received);
            Assert.Equal("PZ", sent.RealizeAs);
            Assert.StartsWith("PZ ", sent.Number);
            // The server records the order as realised as PZ, with a PZ number, and marks it done.
            Assert.True(app.Server.Data.Orders.Single(o => o.Id == "ZD 1/2026").IsDone);
        }

        [Fact]
        public void OrderPage_DeletesTheOrder_AndRefreshesStocks()
        {
            var app = new AppDriver();
            var list = app.OpenOrders(DocumentType.ZK, s => s.SortDocItemsBy = Models.SortDocItems.NameDesc);
            var page = Open(app, list, "ZK 1/2026");
            // With NameDesc sorting, SRUBA-M6 comes before KLEJ-01.
            Assert.Equal(new[] { "SRUBA-M6", "KLEJ-01" }, page.Items.Select(i => i.Article.Symbol));

            // The server's stock is changed to 77, and the order page must show it after
            // SynchronizeStocks.
            app.Run(() => app.Server.Data.Articles.Single(a => a.Symbol == "SRUBA-M6").Stocks["MAG"] = 77);
            app.Execute(page.SynchronizeStocks);
            app.WaitFor(() => page.Items.Single(i => i.Article.Symbol == "SRUBA-M6").Article.Stock == 77, "the new stock");

            app.Toolbar("Usuń");
            app.Answer("Czy na pewno chcesz usunąć?", "Tak");
            app.WaitFor(() => list.Items.All(d => d.Id != "ZK 1/2026"), "the order gone");
        }

        [Fact]
        public void SeveralOrders_ArePickedTogether_AndSent()
        {
            var app = new AppDriver();
            var list = app.OpenOrders(DocumentType.ZK, s => s.SortDocItemsBy = Models.SortDocItems.Name);
            // Both orders are selected, so opening them together asks with a count of 2 and shows
            // their four lines sorted by name.
            app.Execute(list.SelectAll);
            app.Execute(list.OpenManyDocument);
            app.Answer("Czy chcesz otworzyć wszystkie zaznaczone elementy? (2)", "Tak");
            var page = app.PageModel<CompletionManyDocumentsDetailPageModel>();
            app.WaitFor(() => page.Items.Count == 4, "the lines of both orders");
            Assert.Equal(new[] { "FARBA-B", "KLEJ-01", "PEDZEL-50", "SRUBA-M6" }, page.Items.Select(i => i.Article.Symbol));

            app.Run(() => page.Barcode = Farba);
            app.Execute(page.BarcodeCompleted);
            app.WaitFor(() => page.Items.Where(i => i.Article.Symbol == "FARBA-B").Sum(i => i.Quantity) == 0, "the paint of ZK 2 picked");
            // A weighed label's quantity below one, written with a dot, counts on a device whose decimal separator is a comma.
            var culture = app.Run(() => System.Globalization.CultureInfo.CurrentCulture);
            app.Run(() =>
            {
                System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pl-PL");
                // Under pl-PL the decimal separator is a comma, yet "P0.5_" must still count as
                // 0.5: KLEJ-01 goes from 2 missing to 1.5.
                page.Barcode = "P0.5_" + Klej;
                page.BarcodeCompleted.Execute(null);
            });
            app.WaitFor(() => page.Items.Where(i => i.Article.Symbol == "KLEJ-01").Sum(i => i.Quantity) == 1.5m, "half a glue of ZK 1 picked");
            app.Run(() => System.Globalization.CultureInfo.CurrentCulture = culture);

            app.Toolbar("Wyślij");
            app.Answer("Czy chcesz wysłać?", "Tak");
            // A single send of the combined page sends both orders, and the server receives each
            // one.
            app.Answer("Wysłanych dokumentów: 2", "ok");
            Assert.Equal(new[] { "ZK 1/2026", "ZK 2/2026" }, app.Server.Received.Select(r => r.Document.Id).OrderBy(i => i));
        }
    }
}
