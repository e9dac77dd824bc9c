/*
 * Provides shared AppDriver helpers for the document tests and checks the document flows end to
 * end. These cover creating PZ, WZ, MM and RW documents, yearly numbering, adding lines by scan,
 * camera and article list, delivery-code checks, the demo line limit, sending to the test server,
 * and the list's search, selection and row menu. Settings changes go through the container's
 * AppSettings with Read, change and Save, so they are stored before the pages read them. Stored
 * reads a document back through IDocumentService, and Shown and Quantities compare page and store
 * in different orders.
 */
using System;
using System.Linq;
using CommonM.Models;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Services.Interfaces;
using Xunit;
using ZXing.Net.Mobile.Forms;

namespace MobileAppMvvm.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// Barcodes the scans use; the tests expect them to resolve to the articles KLEJ-01 and
        /// SRUBA-M6.
        /// </summary>
        internal const string Klej = "5901234000017", Sruba = "5901234000024";
        /// <summary>
        /// Document ids end in the current year, so every expected id is built as type, number,
        /// slash and Year.
        /// </summary>
        internal static readonly string Year = DateTime.Now.Year.ToString();

        /// <summary>
        /// Resolved from the FreshIOC container through app.Run, the same route the helpers below
        /// take into the app.
        /// </summary>
        internal static IDocumentService Documents(AppDriver app) => app.Run(() => FreshMvvm.FreshIOC.Container.Resolve<IDocumentService>());

        /// <summary>
        /// Blocks on the service's task with Result; CreatePz_AsksForAContractor expects null for
        /// an id that was never stored.
        /// </summary>
        internal static Document Stored(AppDriver app, string id) => app.Run(() => Documents(app).GetDocumentDetails(id).Result);

        /// <summary>Changes the stored settings as the application settings page does.</summary>
        internal static void Settings(AppDriver app, Action<AppSettings> change)
            => app.Run(() => { var s = FreshMvvm.FreshIOC.Container.Resolve<AppSettings>(); s.Read(); change(s); s.Save(); });

        /// <summary>
        /// Creates a PZ from the list and accepts the prompt offering a contractor. It waits for
        /// the three contractors, narrows them to one with the search text 6760 and taps it; the
        /// tests expect contractor K3 on the document.
        /// </summary>
        internal static DocumentDetailPageModel CreatePzWithContractor(AppDriver app)
        {
            var list = app.OpenDocumentList(DocumentType.PZ);
            app.Execute(list.CreateDocument);
            app.Answer("nie posiada przypisanego kontrahenta", "Tak");
            var contractors = app.PageModel<ContractorListPageModel>();
            app.WaitFor(() => contractors.Items != null && contractors.Items.Count() == 3, "the contractors");
            app.Run(() => contractors.Input = "6760");
            app.WaitFor(() => contractors.Items.Count() == 1, "the search by NIP");
            app.Execute(contractors.ItemTapped, contractors.Items.Single());
            return app.PageModel<DocumentDetailPageModel>();
        }

        internal static void Scan(AppDriver app, DocumentDetailPageModel page, string code)
        {
            // The barcode must be set before BarcodeCompleted runs.
            app.Run(() => page.Barcode = code);
            app.Execute(page.BarcodeCompleted);
        }

        /// <summary>
        /// Confirms the ArticleDetails popup, typing a quantity first only when one is given; with
        /// null the popup's own value is accepted, such as a label quantity or the default amount.
        /// </summary>
        private static void ConfirmDetails(AppDriver app, string quantity = null)
        {
            var popup = app.Popup<ArticleDetails>();
            if (quantity != null)
                app.Type(popup, "QuantityInput", quantity);
            app.Click(popup, "OK");
        }

        /// <summary>The lines the page shows once it has reloaded them after an add.</summary>
        internal static decimal[] Shown(DocumentDetailPageModel page) => page.Items.Select(i => i.Quantity).OrderBy(q => q).ToArray();

        /// <summary>
        /// Stored quantities in line Id order, whereas Shown sorts the page's quantities by value:
        /// in the scanning test the store gives 5, 4 and the page 4, 5.
        /// </summary>
        internal static decimal[] Quantities(AppDriver app, string id) => Stored(app, id).Items.OrderBy(i => i.Id).Select(i => i.Quantity).ToArray();

        [Fact]
        public void DocumentsMenu_OpensTheTypesList_OrSaysThePermissionIsMissing()
        {
            var app = new AppDriver();
            // Opening the WZ list must show its titled page; after UPS_CanAddNewPZ is switched
            // off, opening the PZ list is refused with a permission message instead.
            var list = app.OpenDocumentList(DocumentType.WZ);
            app.WaitForLine("page shown: Wydanie zewnętrzne");
            app.Back();

            Settings(app, s => s.UPS_CanAddNewPZ = false);
            app.Back();
            app.Execute(app.PageModel<StartPageModel>().ShowDocuments);
            app.Execute(app.Shows<DocumentsPageModel>("Dokumenty").ShowDocumentList, DocumentType.PZ);
            app.Answer("Nie masz uprawnień do tworzenia PZ", "Ok");
        }

        [Fact]
        public void CreatePz_AsksForAContractor_AndNoGivesTheNumberBack()
        {
            var app = new AppDriver();
            var detail = CreatePzWithContractor(app);
            var document = Stored(app, "PZ 1/" + Year);
            Assert.Equal("K3", document.ContractorId);
            Assert.Equal("Farbex S.A.", document.ContractorName);

            // Answering Nie to the contractor prompt returns to the list without storing PZ 2;
            // after two such refusals DocumentsPZLastNumber is still 1, so no number was used up.
            app.Back();
            var list = app.PageModel<DocumentListPageModel>();
            app.Execute(list.CreateDocument);
            app.Answer("nie posiada przypisanego kontrahenta", "Nie");
            app.WaitFor(() => app.CurrentPage.BindingContext is DocumentListPageModel, "the list again");
            Assert.Null(Stored(app, "PZ 2/" + Year));
            app.Execute(list.CreateDocument);
            app.Answer("nie posiada przypisanego kontrahenta", "Nie");
            app.WaitFor(() => app.CurrentPage.BindingContext is DocumentListPageModel, "the list again");
            Assert.Equal(1, app.Run(() => FreshMvvm.FreshIOC.Container.Resolve<AppSettings>().DocumentsPZLastNumber));
        }

        [Fact]
        public void Numbers_StartAgainInANewYear()
        {
            var app = new AppDriver();
            // The stored year is last year with counters 41 and 7. The first document of each type
            // in the new year gets number 1 and the next WZ gets 2, so the counters restart per
            // type.
            Settings(app, s => { s.DocumentsLastYear = DateTime.Now.Year - 1; s.DocumentsWZLastNumber = 41; s.DocumentsPZLastNumber = 7; });

            var wz = app.Run(() => Documents(app).CreateDocument(DocumentType.WZ));
            var pz = app.Run(() => Documents(app).CreateDocument(DocumentType.PZ));

            Assert.Equal("WZ 1/" + Year, wz.Id);
            Assert.Equal("PZ 1/" + Year, pz.Id);
            Assert.Equal("WZ 2/" + Year, app.Run(() => Documents(app).CreateDocument(DocumentType.WZ)).Id);
        }

        [Fact]
        public void Scanning_AddsLines_SumsThem_TakesLabelQuantities_AndRefusesUnknownCodes()
        {
            var app = new AppDriver();
            Settings(app, s => s.ShowDetails = true);
            var page = CreatePzWithContractor(app);
            var id = "PZ 1/" + Year;

            // With ShowDetails on, every scan opens ArticleDetails: 3 then 2 of Klej sum into one
            // line of 5, and the P4_ prefix gives Sruba a quantity of 4 without typing.
            Scan(app, page, Klej);
            ConfirmDetails(app, "3");
            app.WaitFor(() => Shown(page).SequenceEqual(new[] { 3m }), "the first line");
            Scan(app, page, Klej);
            ConfirmDetails(app, "2");
            app.WaitFor(() => Shown(page).SequenceEqual(new[] { 5m }), "the summed line");
            Scan(app, page, "P4_" + Sruba);
            ConfirmDetails(app);
            app.WaitFor(() => Shown(page).SequenceEqual(new[] { 4m, 5m }), "the label quantity");
            Assert.Equal(new[] { 5m, 4m }, Quantities(app, id));
            app.WaitFor(() => page.Items.Count == 2, "the page lines");

            // An unknown code is refused, and the logged dialog must offer both Dodaj produkt and
            // Ok.
            Scan(app, page, "0000000000000");
            app.Answer("Nie znaleziono towaru o podanym kodzie kreskowym", "Ok");
            Assert.Contains(app.Lines, l => l.Contains("[Dodaj produkt | Ok]"));
        }

        [Fact]
        public void DeliveryCode_IsCheckedOnTheServer_WhenTheRealTimeCheckIsOn()
        {
            var app = new AppDriver();
            Settings(app, s => { s.ShowDetails = true; s.CanAddedDeliveryCode = true; s.CheckInRealTimeSerialCodeAndSerialQuantity = true; });
            var page = CreatePzWithContractor(app);

            // With the real-time check on, the server refuses 8 of KLEJ-01 on batch D-KLEJ-1.
            Scan(app, page, Klej);
            var popup = app.Popup<ArticleDetailsWithDeliveryCodePopup>();
            app.Type(popup, "DeliveryCodeInput", "D-KLEJ-1");
            app.Type(popup, "QuantityInput", "8");
            app.Click(popup, "OK");
            app.Answer("Za mała ilość na dostawie D-KLEJ-1", "ok");

            // A code typed over a batch picked from the list counts; a bad quantity keeps the popup open to correct it.
            Scan(app, page, Klej);
            popup = app.Popup<ArticleDetailsWithDeliveryCodePopup>();
            app.Click(popup, "+");
            var deliveries = app.Popup<DeliveryCodeListPopup>();
            app.Run(() => ((Xamarin.Forms.IListViewController)deliveries.FindByName("MyListView")).NotifyRowTapped(1, null));
            app.WaitFor(() => ((Xamarin.Forms.Entry)popup.FindByName("DeliveryCodeInput")).Text == "D-KLEJ-2", "the batch picked");
            app.Type(popup, "DeliveryCodeInput", "D-KLEJ-1");
            app.Type(popup, "QuantityInput", "0");
            app.Click(popup, "OK");
            app.Answer("Podano nieprawidłową ilość", "Ok");
            app.Type(app.Popup<ArticleDetailsWithDeliveryCodePopup>(), "QuantityInput", "5");
            app.Click(popup, "OK");

            app.WaitFor(() => page.Items.Count == 1, "the line");
            // The typed code, not the one picked from the list, and the corrected quantity 5 must
            // be what reaches the line.
            Assert.Equal(("D-KLEJ-1", 5m), (page.Items[0].DeliveryCode, page.Items[0].Quantity));
        }

        [Fact]
        public void Demo_RefusesTheSixthLine_AndWithoutSummingAScanIsANewLine()
        {
            var app = new AppDriver();
            Settings(app, s => s.SumArticlesToOnePosition = false);
            var page = CreatePzWithContractor(app);
            var id = "PZ 1/" + Year;

            // With SumArticlesToOnePosition off, the repeated prefix 1 still adds a line, so five
            // scans make five lines; n.ToString("000") pads to 001 and so on before
            // CommonM.EAN13.GetEAN13.
            foreach (var n in new[] { 1, 1, 2, 3, 4 })
            {
                var count = page.Items.Count;
                Scan(app, page, CommonM.EAN13.GetEAN13("590123400" + n.ToString("000")));
                app.WaitFor(() => page.Items.Count == count + 1, "a new line");
            }
            // A sixth line is refused with the demo limit message, and the store keeps five.
            Scan(app, page, CommonM.EAN13.GetEAN13("590123400005"));
            app.Answer("W wersji demo dokument nie może posiadać więcej niż 5 pozycji", "ok");
            Assert.Equal(5, Quantities(app, id).Length);
        }

        [Fact]
        public void Lines_ComeFromTheCamera_AndFromTheArticleList_WithTheDefaultQuantity()
        {
            var app = new AppDriver();
            Settings(app, s => s.ShowDetails = true);
            var page = CreatePzWithContractor(app);
            var id = "PZ 1/" + Year;

            // Sets the page's default amount to 7, which the camera line then takes when its
            // details popup is confirmed untouched.
            app.Execute(page.Quantity);
            var quantity = app.Popup<QuantityPopup>();
            app.Type(quantity, "Quantity", "7");
            app.Click(quantity, "OK");
            app.WaitFor(() => page.Amount == 7, "the default quantity");

            app.Execute(page.OpenScanner);
            app.PageModel<ScannerPageModel>();
            // Hands the Sruba code to the scanner view's camera, which adds the line with quantity
            // 7.
            app.Run(() => ZXingScannerView.Camera.Show(Sruba));
            ConfirmDetails(app);
            app.WaitFor(() => Shown(page).SequenceEqual(new[] { 7m }), "the scanned line");

            app.Execute(page.Article);
            var articles = app.PageModel<ArticleListPageModel>();
            app.WaitFor(() => articles.Items != null && articles.Items.Any(), "the articles");
            // Picking FARBA-B from the article list also goes through ArticleDetails, here with
            // quantity 2, which identifies its stored line.
            app.Execute(articles.ItemTapped, articles.Items.Single(a => a.Symbol == "FARBA-B"));
            ConfirmDetails(app, "2");
            app.WaitFor(() => page.Items.Count == 2, "the picked line");
            Assert.Equal("FARBA-B", Stored(app, id).Items.Single(i => i.Quantity == 2).Article.Symbol);
        }

        [Fact]
        public void Mm_AsksForBothWarehouses_AndStoresThem()
        {
            var app = new AppDriver();
            var list = app.OpenDocumentList(DocumentType.MM);
            app.Execute(list.CreateDocument);
            // MM creation asks for a start and a destination warehouse. The test expects the
            // start, MAG, stored as WarehouseIn and the destination, MAG2, as WarehouseOut, and
            // the toolbar item to show both.
            var popup = app.Popup<ChooseWarehousesPopup>();
            app.Run(() =>
            {
                ((Xamarin.Forms.Picker)popup.FindByName("StartWarehouse")).SelectedItem = "MAG";
                ((Xamarin.Forms.Picker)popup.FindByName("DestinationWarehouse")).SelectedItem = "MAG2";
            });
            app.Click(popup, "OK");

            app.WaitFor(() => Stored(app, "MM 1/" + Year).WarehouseOut == "MAG2", "the warehouses");
            Assert.Equal("MAG", Stored(app, "MM 1/" + Year).WarehouseIn);
            app.Toolbar("Pokaż magazyny");
            app.Answer("Magazyn wejściowy:\nMAG\n Magazyn wyjściowy:\nMAG2", "ok");
        }

        [Fact]
        public void Send_DeliversTheDocumentToTheServer_AndAFailureKeepsIt()
        {
            var app = new AppDriver();
            Settings(app, s => s.RemoveNewDocumentAfterSent = false);
            var page = CreatePzWithContractor(app);
            var id = "PZ 1/" + Year;
            Scan(app, page, Klej);
            app.WaitFor(() => page.Items.Count == 1, "a line");

            // With the server stopped, the send fails with the connection error and the document
            // stays unsent. After a restart the same send succeeds, the server receives exactly
            // one document with its id, contractor, warehouse and line, and the stored copy is
            // marked sent.
            app.StopServer();
            app.Execute(page.Send);
            app.Answer("Czy na pewno chcesz wysłać dokument?", "Tak");
            app.Answer("Connection refused", "Ok");
            Assert.False(Stored(app, id).IsSent);

            var server = app.RestartServer();
            app.Execute(page.Send);
            app.Answer("Czy na pewno chcesz wysłać dokument?", "Tak");
            app.PageModel<DocumentListPageModel>();
            var received = Assert.Single(server.Received);
            Assert.Equal(id, received.Document.Id);
            Assert.Equal("K3", received.Document.ContractorId);
            Assert.Equal("MAG", received.Document.WarehouseIn);
            Assert.Equal("KLEJ-01", received.Document.Items.Single().Article.Symbol);
            Assert.True(Stored(app, id).IsSent);
        }

        [Fact]
        public void List_SearchesSelectsAndRunsTheRowMenu()
        {
            var app = new AppDriver();
            // The callback passed to OpenDocumentList creates three RW documents, and the list
            // must then show all three.
            var list = app.OpenDocumentList(DocumentType.RW, () =>
            {
                foreach (var n in new[] { 1, 2, 3 })
                    app.Run(() => Documents(app).CreateDocument(DocumentType.RW));
            });
            app.WaitFor(() => list.Items.Count == 3, "three documents");

            // The search text 2/ matches only RW 2, and clearing it brings back all three.
            app.Run(() => list.Input = "2/");
            app.WaitFor(() => list.Items.Count == 1, "the search");
            app.Run(() => list.Input = "");
            app.WaitFor(() => list.Items.Count == 3, "all again");

            app.Execute(list.SelectAll);
            Assert.True(list.IsSelectMode);
            Assert.All(list.Items, d => Assert.True(d.IsSelected));
            app.Execute(list.CancelSelection);

            var first = list.Items.Single(d => d.Id == "RW 1/" + Year);
            app.Execute(list.ShowContextMenu, first);
            app.Answer(first.Id, "Usuń");
            app.Answer("Czy na pewno chcesz usunąć dokument?", "Tak");
            app.WaitFor(() => list.Items.Count == 2, "the deleted row gone");

            // In select-many mode a tap selects a row instead of opening it, and the delete prompt
            // reports the count of selected rows, here 1.
            app.Execute(list.SelectMany);
            app.Execute(list.ItemTapped, list.Items[0]);
            app.Execute(list.DeleteManyDocument);
            app.Answer("Czy chcesz usunąć wszystkie zaznaczone elementy? (1)", "Tak");
            app.WaitFor(() => list.Items.Count == 1, "the selected row gone");
        }
    }
}
