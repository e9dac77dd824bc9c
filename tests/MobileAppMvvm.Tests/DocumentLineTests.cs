/*
 * Drives the PZ detail page through its per-line actions with AppDriver. Each test builds a
 * document with a contractor and two scanned lines, then works the line context menus, popups and
 * page commands. It checks the page items, the local stores and the test server's data. Every step
 * waits for the page before the next, because the dialogs and popups must be answered in the order
 * the app raises them. The last test sends the document and reopens it to check that a sent
 * document refuses edits.
 */
using System.Linq;
using MobileAppMvvm.DAL;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Pages;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.ViewModel;
using Xamarin.Forms;
using Xunit;
using static MobileAppMvvm.Tests.DocumentTests;

namespace MobileAppMvvm.Tests
{
    public class DocumentLineTests
    {
        /// <summary>
        /// Key of the document PzWithLines creates: the first PZ numbered in the current year, as
        /// CreatePz_AsksForAContractor in DocumentTests checks.
        /// </summary>
        private static readonly string Id = "PZ 1/" + Year;

        /// <summary>A PZ with one line of KLEJ-01 (quantity 1) and one of SRUBA-M6.</summary>
        private static DocumentDetailPageModel PzWithLines(AppDriver app)
        {
            // Each scan is followed by a wait on the item count, so the second scan starts only
            // after the first line is on the page; the tests expect KLEJ-01 behind Klej and
            // SRUBA-M6 behind Sruba.
            var page = CreatePzWithContractor(app);
            Scan(app, page, Klej);
            app.WaitFor(() => page.Items.Count == 1, "the first line");
            Scan(app, page, Sruba);
            app.WaitFor(() => page.Items.Count == 2, "two lines");
            return page;
        }

        /// <summary>
        /// Single throws when no line, or more than one, has the symbol, so a missing or duplicated
        /// line fails the test at this point.
        /// </summary>
        private static DocumentItemViewModel Line(DocumentDetailPageModel page, string symbol) => page.Items.Single(i => i.Article.Symbol == symbol);

        private static void Menu(AppDriver app, DocumentDetailPageModel page, string symbol, string action)
        {
            // Opens the line's context menu, then answers the dialog that names the symbol with
            // the given action label.
            app.Execute(page.ShowContextMenu, Line(page, symbol));
            app.Answer(symbol, action);
        }

        [Fact]
        public void LineMenu_RemovesAndChangesQuantityLocationAndDescription()
        {
            var app = new AppDriver();
            Settings(app, s => s.ShowVirtualKeyboard = true);
            var page = PzWithLines(app);
            // The scan field takes the focus, and with the setting on its keyboard shows.
            Assert.Contains("keyboard shown", app.Lines);

            // Quantity 0 is refused first; the same popup instance takes the second OK because it
            // stays open after the refusal.
            Menu(app, page, "KLEJ-01", "Zmień ilość");
            var quantity = app.Popup<QuantityPopup>();
            app.Type(quantity, "Quantity", "0");
            app.Click(quantity, "OK");
            app.Answer("Podano nieprawidłową ilość", "Ok");
            // The popup stays open to correct the quantity.
            app.Type(app.Popup<QuantityPopup>(), "Quantity", "9");
            app.Click(quantity, "OK");
            app.WaitFor(() => Line(page, "KLEJ-01").Quantity == 9, "the new quantity");

            Menu(app, page, "KLEJ-01", "Zmień lokalizację");
            var location = app.Popup<LocationPopup>();
            app.Type(location, "Location", "B-07");
            app.Click(location, "OK");
            app.WaitFor(() => Line(page, "KLEJ-01").Article.Location == "B-07", "the line's location");
            // The location change must reach both the local article store and the server's data,
            // and each is checked separately.
            using (var articles = new ArticlesContext())
                Assert.Equal("B-07", articles.Articles.Single(a => a.Symbol == "KLEJ-01").Location);
            app.WaitFor(() => app.Server.Data.Articles.Single(a => a.Symbol == "KLEJ-01").Location == "B-07", "the server's location");

            Menu(app, page, "KLEJ-01", "Zmień opis pozycji");
            var description = app.Popup<DescriptionPopup>();
            app.Type(description, "Description", "uszkodzone opakowanie");
            app.Click(description, "OK");
            app.WaitFor(() => Line(page, "KLEJ-01").Description == "uszkodzone opakowanie", "the description");

            // Removal needs a confirmation; afterwards the stored document keeps only the KLEJ-01
            // line.
            Menu(app, page, "SRUBA-M6", "Usuń");
            app.Answer("Czy na pewno chcesz usunąć artykuł?", "Tak");
            app.WaitFor(() => page.Items.Count == 1, "the line gone");
            Assert.Single(Stored(app, Id).Items);

            // Without the server a location change and a stock refresh say what failed.
            app.StopServer();
            Menu(app, page, "KLEJ-01", "Zmień lokalizację");
            location = app.Popup<LocationPopup>();
            app.Type(location, "Location", "B-08");
            app.Click(location, "OK");
            app.Answer("Błąd", "ok");
            // Log length before the stock refresh, so only lines written after it are searched: an
            // error must not be followed by a success toast.
            var line = app.Lines.Length;
            app.Execute(page.SynchronizeStocks);
            app.Answer("Błąd", "Ok");
            Assert.DoesNotContain(app.Lines.Skip(line), l => l.StartsWith("toast:"));
        }

        [Fact]
        public void LineMenu_TakesADeliveryFromTheList_AndShowsThePicture()
        {
            var app = new AppDriver();
            Settings(app, s => s.CanAddedDeliveryCode = true);
            var page = PzWithLines(app);

            // The delivery code is edited in a LocationPopup; '+' opens the delivery list, and
            // tapping the row at index 1 copies D-KLEJ-2 into the popup's Location entry before
            // OK.
            Menu(app, page, "KLEJ-01", "Zmień kod dostawy");
            var code = app.Popup<LocationPopup>();
            app.Click(code, "+");
            var deliveries = app.Popup<DeliveryCodeListPopup>();
            app.Run(() => ((IListViewController)deliveries.FindByName("MyListView")).NotifyRowTapped(1, null));
            app.WaitFor(() => ((Entry)code.FindByName("Location")).Text == "D-KLEJ-2", "the chosen delivery");
            app.Click(code, "OK");
            app.WaitFor(() => Line(page, "KLEJ-01").DeliveryCode == "D-KLEJ-2", "the delivery on the line");

            // The picture action opens the image page, whose static Image must end up with a
            // stream source.
            Menu(app, page, "KLEJ-01", "Pobierz i pokaż zdjęcie");
            app.PageModel<ArticleImagePageModel>();
            app.WaitFor(() => ArticleImagePage.Image.Source is StreamImageSource, "the picture");
        }

        [Fact]
        public void Comment_StocksUndoAndKeyboard_WorkOnTheDocument_AndASentOneIsReadOnly()
        {
            var app = new AppDriver();
            Settings(app, s => s.RemoveNewDocumentAfterSent = false);
            var page = PzWithLines(app);
            // Without ShowVirtualKeyboard set, the focused scan field leaves the keyboard hidden,
            // unlike the first test.
            Assert.Contains("keyboard hidden", app.Lines);
            Assert.DoesNotContain("keyboard shown", app.Lines);

            app.Execute(page.SetComment);
            var comment = app.Popup<CommentPopup>();
            app.Type(comment, "Comment", "dostawa poranna");
            app.Click(comment, "OK");
            app.WaitFor(() => Stored(app, Id).Comment == "dostawa poranna", "the comment");

            // Raises the server's MAG stock of KLEJ-01 to 99, so the refresh has a visible result
            // on the line.
            app.Run(() => app.Server.Data.Articles.Single(a => a.Symbol == "KLEJ-01").Stocks["MAG"] = 99);
            app.Execute(page.SynchronizeStocks);
            app.WaitForLine("toast: Zaktualizowano stany magazynowe");
            app.WaitFor(() => Line(page, "KLEJ-01").Article.Stock == 99, "the new stock");

            // Undo: a second scan makes the quantity 2, and typing the same code into the undo
            // popup takes one off, 2 to 1; Anuluj closes the popup without undoing, so the next
            // scan adds again.
            Scan(app, page, Klej);
            app.WaitFor(() => Line(page, "KLEJ-01").Quantity == 2, "the second scan");
            app.Execute(page.Cancel);
            var undo = app.Popup<CancelScanningPopup>();
            app.Type(undo, "BarcodeInput", Klej);
            app.Click(undo, "OK");
            app.WaitFor(() => Line(page, "KLEJ-01").Quantity == 1, "the undone scan");
            app.Execute(page.Cancel);
            app.Click(app.Popup<CancelScanningPopup>(), "Anuluj");
            Scan(app, page, Klej);
            app.WaitFor(() => Line(page, "KLEJ-01").Quantity == 2, "a normal scan after Anuluj");
            // Opens the camera from the undo popup; leaving it with Back undoes nothing, so the
            // following scan counts normally (2 to 3), while the camera reading Klej undoes one (3
            // to 2).
            void CameraFromUndo()
            {
                app.Execute(page.Cancel);
                var popup = app.Popup<CancelScanningPopup>();
                app.Run(() => ((IButtonController)popup.FindByName("CameraBtn")).SendClicked());
                app.PageModel<ScannerPageModel>();
            }
            CameraFromUndo();
            app.Back();
            Scan(app, app.PageModel<DocumentDetailPageModel>(), Klej);
            app.WaitFor(() => Line(page, "KLEJ-01").Quantity == 3, "a normal scan after the camera left without a code");
            CameraFromUndo();
            app.Run(() => ZXing.Net.Mobile.Forms.ZXingScannerView.Camera.Show(Klej));
            app.WaitFor(() => Line(page, "KLEJ-01").Quantity == 2, "the scan undone by the camera");

            // Each toggle is judged only by the keyboard lines logged after it: the first shows
            // the keyboard, the second hides it.
            var line = app.Lines.Length;
            app.Execute(page.ToggleKeyboard);
            Assert.Equal(new[] { "keyboard shown" }, app.Lines.Skip(line).Where(l => l.StartsWith("keyboard")));
            line = app.Lines.Length;
            app.Execute(page.ToggleKeyboard);
            Assert.Equal(new[] { "keyboard hidden" }, app.Lines.Skip(line).Where(l => l.StartsWith("keyboard")));

            // RemoveNewDocumentAfterSent off keeps the sent document in the list so it can be
            // reopened; its line menu then only reports that it was sent, and the comment editor
            // is disabled.
            app.Execute(page.Send);
            app.Answer("Czy na pewno chcesz wysłać dokument?", "Tak");
            var list = app.PageModel<DocumentListPageModel>();
            app.WaitFor(() => list.Items.Count == 1, "the sent document");
            app.Execute(list.ItemTapped, list.Items.Single());
            page = app.PageModel<DocumentDetailPageModel>();
            app.WaitFor(() => page.Items.Count == 2, "the lines");
            app.Execute(page.ShowContextMenu, Line(page, "KLEJ-01"));
            app.Answer("Dokument został już wysłany. Nie można zmieniać nic na pozycji.", "Ok");
            app.Execute(page.SetComment);
            Assert.False(app.Run(() => ((Editor)app.Popup<CommentPopup>().FindByName("Comment")).IsEnabled));
        }
    }
}
