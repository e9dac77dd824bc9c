/*
 * Page model for one warehouse document's detail page. It lists the document's items, adds items
 * from scanned or typed barcodes, and edits, deletes or subtracts items. It also changes the
 * comment and warehouses, and sends or deletes the whole document. Init stores the
 * DocumentViewModel and loads its items, and the commands below read that stored document, so Init
 * must run before the page appears. A scan travels from Barcode (typed, or returned by the camera
 * page through ReverseInit) through BarcodeCompleted and ShowDetailsPopup to AddArticle, which
 * writes through the services and reloads Items with LoadItems. Amount, IsCanceling and
 * undoByCamera are state shared along that path: they set the quantity and sign of the next added
 * item.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Pages.UserControls.Entry;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    /// <summary>
    /// FreshBasePageModel supplies CurrentPage, CoreMethods and the Init, ReverseInit and
    /// ViewIsAppearing hooks overridden below; each command property builds a new Command on every
    /// read.
    /// </summary>
    public class DocumentDetailPageModel : FreshBasePageModel
    {
        private readonly IUserDialogs _userDialogs;
        private readonly IDataService _dataService;
        private readonly IOrderService _orderService;
        private readonly IClientService _clientService;
        private readonly IArticleService _articleService;
        private readonly IDocumentService _documentService;
        private readonly AppSettings _appSettings;
        private readonly IMapper _mapper;
        /// <summary>
        /// The document shown by this page, set only in Init. ReverseInit and
        /// ShowChooseWarehousePopup change its contractor and warehouse fields in place, and every
        /// sent-check below reads its IsSent.
        /// </summary>
        private DocumentViewModel _document;
        private bool isEmpty;
        private bool _isMM;
        private bool isCanceling;
        /// <summary>
        /// Set when the camera is opened from the cancel popup and cleared on the next
        /// ViewIsAppearing. ReverseInit copies it into IsCanceling, so a code returned by that
        /// camera is subtracted rather than added.
        /// </summary>
        private bool undoByCamera;
        private bool isKeyboardVisible;
        private bool isShowKeyboardEnabled;
        private int rotationDegrees;
        private bool isUpdated;
        private string barcode;
        private bool isSent;
        /// <summary>
        /// Looked up by name on the current page at every access, so the page must hold a
        /// CustomEntry named "BarcodeInput". Popups and errors hand focus back to it so the next
        /// scan goes into the entry.
        /// </summary>
        public CustomEntry BarcodeInput => CurrentPage.FindByName<CustomEntry>("BarcodeInput");
        public string EmptyListText => "Dokument pusty.\r\nRozpocznij skanowanie towarów.";
        public bool IsEmpty
        {
            get => isEmpty;
            set
            {
                if (isEmpty == value) return;
                isEmpty = value;
                RaisePropertyChanged(nameof(IsEmpty));
            }
        }
        public bool IsMM
        {
            get => _isMM;
            set
            {
                if (_isMM == value)
                    return;
                _isMM = value;
                RaisePropertyChanged(nameof(IsMM));
            }
        }

        public bool IsCanceling
        {
            get => isCanceling;
            set
            {
                if (isCanceling == value) return;
                isCanceling = value;
                RaisePropertyChanged(nameof(IsCanceling));
            }
        }

        /// <summary>
        /// Read once in the constructor. When false, a scan skips the details popups and the item
        /// is added straight away with Amount.
        /// </summary>
        public bool IsShowDetailsEnabled { get; }
        public bool IsKeyboardVisible
        {
            get => isKeyboardVisible;
            set
            {
                if (isKeyboardVisible == value) return;
                isKeyboardVisible = value;
                // Also notifies the ToggleKeyboard command property, so bindings read it again and
                // pick up a fresh Command.
                RaisePropertyChanged("ToggleKeyboard");
                RaisePropertyChanged(nameof(IsKeyboardVisible));
            }
        }

        public bool IsShowKeyboardEnabled
        {
            get => isShowKeyboardEnabled;
            set
            {
                if (isShowKeyboardEnabled == value) return;
                isShowKeyboardEnabled = value;
                RaisePropertyChanged(nameof(IsShowKeyboardEnabled));
            }
        }

        public int RotationDegrees
        {
            get => rotationDegrees;
            set
            {
                if (rotationDegrees == value) return;
                rotationDegrees = value;
                RaisePropertyChanged(nameof(RotationDegrees));
            }
        }

        public bool IsUpdated
        {
            get => isUpdated;
            set
            {
                if (isUpdated == value) return;
                isUpdated = value;
                RaisePropertyChanged(nameof(IsUpdated));
            }
        }

        public string Barcode
        {
            get => barcode;
            set
            {
                if (string.Equals(barcode, value, StringComparison.Ordinal)) return;
                barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        /// <summary>
        /// Quantity used by the next scan that adds without a popup, and the starting value shown
        /// in the details popups. It starts at 1 from the field initializer, is changed by the
        /// Quantity command or by a printed label, and AddArticle resets it to 1 after each
        /// successful add.
        /// </summary>
        public decimal Amount
        {
            get => amount;
            set
            {
                if (decimal.Equals(amount, value)) return;
                amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }

        public bool IsSent
        {
            get => isSent;
            set
            {
                if (isSent == value) return;
                isSent = value;
                RaisePropertyChanged(nameof(IsSent));
            }
        }
        /// <summary>
        /// LoadItems replaces the whole collection. Only DeleteDocumentItem edits it in place. The
        /// setter compares references, so assigning the same instance raises no notification.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> Items
        {
            get => items;
            set
            {
                if (Equals(items, value))
                    return;
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        private decimal amount = 1;
        private ObservableCollection<DocumentItemViewModel> items = new ObservableCollection<DocumentItemViewModel>();

        /// <summary>
        /// All dependencies are injected. The settings object is read here once and read again only
        /// in ShowChooseWarehousePopup.
        /// </summary>
        public DocumentDetailPageModel(IUserDialogs userDialogs, IDataService dataService, IOrderService orderService, IMapper mapper, IArticleService articleService, IDocumentService documentService, IClientService clientService, ISettingsService settingsService)
        {
            _appSettings = settingsService.Get();
            _appSettings.Read();
            _orderService = orderService;
            _userDialogs = userDialogs;
            _dataService = dataService;
            _mapper = mapper;
            _articleService = articleService;
            _documentService = documentService;
            _clientService = clientService;
            IsShowDetailsEnabled = _dataService.IsShowDetailsEnabled();
            IsShowKeyboardEnabled = _dataService.IsShowVirtualKeyboardEnabled();
            // The on-screen keyboard starts visible exactly when the setting allows it;
            // ToggleKeyboard flips it later.
            IsKeyboardVisible = IsShowKeyboardEnabled;
            IsMM = false;
            IsSent = false;
        }

        /// <summary>
        /// The title is the document Id, or OriginalNumber when that is present. Items are loaded
        /// at once unless the document is PZ, PW, WZ or RW with no contractor. In that case
        /// ViewIsAppearing asks for a contractor first, and the list stays empty until something
        /// later calls LoadItems.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);
            if (initData is DocumentViewModel document)
            {
                CurrentPage.Title = document.Id;
                if(!string.IsNullOrEmpty(document.OriginalNumber))
                    CurrentPage.Title = document.OriginalNumber;
                this._document = document;
                IsSent = this._document.IsSent;
                // && binds tighter than ||, so the condition reads "type is none of the four" OR
                // "a contractor is set". For example, WZ with an empty ContractorId gives false ||
                // false and skips loading, while WZ with a contractor loads.
                if (this._document.Type != DocumentType.PZ &&
                    this._document.Type != DocumentType.PW &&
                    this._document.Type != DocumentType.WZ &&
                    this._document.Type != DocumentType.RW ||
                    !string.IsNullOrEmpty(this._document.ContractorId))
                {
                    await LoadItems();
                }
            }
        }

        /// <summary>
        /// Handles data returned by pages pushed from here. A string is taken as a scanned code, a
        /// Contractor is assigned to the document, and an Article goes to the details popup.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            if (returnedData is string barcode)
            {
                // A code from a camera opened through the cancel popup becomes a cancellation, and
                // one from OpenScanner becomes a normal add.
                IsCanceling = undoByCamera;
                Barcode = barcode;
                // The code then follows the same BarcodeCompleted path as typed input; the command
                // ignores its parameter.
                BarcodeCompleted.Execute(null);
            }
            
            else if (returnedData is Contractor contractor)
            {
                // The contractor is stored on the shared view model first and then handed to
                // AddDocument together with the whole document.
                _document.ContractorId = contractor.Id;
                _document.ContractorName = contractor.Name;
                _documentService.AddDocument(_document);
            }

            else if (returnedData is Article article)
                ShowDetailsPopup(article);
        }

        /// <summary>
        /// Runs each time the page appears. It checks that a contractor and warehouses are set,
        /// prunes toolbar items by document type and state, refreshes IsEmpty and focuses the
        /// barcode entry.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {

            base.ViewIsAppearing(sender, e);
            // Back from the camera, with or without a code: the next camera code is a normal scan.
            undoByCamera = false;
            if (this._document.Type == DocumentType.WZ ||
                this._document.Type == DocumentType.RW ||
                this._document.Type == DocumentType.PZ ||
                this._document.Type == DocumentType.PW
                )
            {
                if (string.IsNullOrEmpty(_document.ContractorId))
                {
                    // "Tak" opens the contractor list, whose choice comes back through
                    // ReverseInit. Declining calls DeductNumber for the document type and leaves
                    // the page.
                    if (await CoreMethods.DisplayAlert("Informacja", "Twój dokument nie posiada przypisanego kontrahenta, czy chcesz go dodać?", "Tak", "Nie"))
                        await CoreMethods.PushPageModel<ContractorListPageModel>(true);
                    else
                    {
                        _documentService.DeductNumber(_document.Type);
                        await CoreMethods.PopPageModel(false, true);
                    }
                }
            }

            // MM documents turn on IsMM. They reopen the warehouse popup on every appearance while
            // the stored details still have no WarehouseOut.
            if (_document.Type == DocumentType.MM)
            {
                IsMM = true;
                var dok = await _documentService.GetDocumentDetails(_document.Id);
                if (dok.WarehouseOut == null)
                {
                    ShowChooseWarehousePopup(_document);
                }
            }

            // The same WarehouseOut check applies to ZD and ZK documents when the BaselinkerProxy
            // proxy is used. ShowChooseWarehousePopup then shows its single-warehouse variant.
            if (_appSettings.ProxyType == "BaselinkerProxy")
            {
                if (_document.Type == DocumentType.ZD || _document.Type == DocumentType.ZK)
                {
                    var dok = await _documentService.GetDocumentDetails(_document.Id);
                    if (dok.WarehouseOut == null)
                    {
                        ShowChooseWarehousePopup(_document);
                    }
                }
                
            }


            // The "Zmień magazyny" and "Pokaż magazyny" toolbar items are kept only for MM
            // documents or when the BaselinkerProxy proxy is used. Items are matched by their
            // display text, so renaming them in the page markup breaks this.
            if (_document.Type != DocumentType.MM && _appSettings.ProxyType != "BaselinkerProxy")
            {
                // ToList takes a snapshot, so removing items does not change the sequence being
                // enumerated.
                foreach (var toolbarItem in CurrentPage.ToolbarItems.Where(x => x.Text == "Zmień magazyny" || x.Text == "Pokaż magazyny").ToList())
                    CurrentPage.ToolbarItems.Remove(toolbarItem);
            }

            // A document that has been sent loses both warehouse items and the send item.
            if (_document.IsSent)
            {
                foreach (var toolbarItem in CurrentPage.ToolbarItems.Where(x => x.Text == "Zmień magazyny" || x.Text == "Pokaż magazyny").ToList())
                    CurrentPage.ToolbarItems.Remove(toolbarItem);

                // SingleOrDefault throws when more than one toolbar item has this text.
                var sendItem = CurrentPage.ToolbarItems.SingleOrDefault(x => x.Text == "Wyślij");
                if (sendItem != null)
                    CurrentPage.ToolbarItems.Remove(sendItem);
            }

            // Items may have been loaded by Init or by an earlier visit, so emptiness is worked
            // out again here.
            IsEmpty = !Items.Any();
            BarcodeInput.Focus();
        }

        /// <summary>
        /// The popup receives the current comment and the sent flag. OK saves through the service;
        /// Cancel and both outcomes of OK return focus to the barcode entry.
        /// </summary>
        public Command SetComment => new Command(async () =>
        {
            var comment = new CommentPopup(_document.Comment, _document.IsSent);
            comment.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            comment.OnOkClicked += async (se, val) =>
            {
                try
                {
                    _documentService.ChangeDocumentComment(_document.Id,val);
                    // The local comment changes only after the service call returns, so a failed
                    // save leaves the shown value unchanged.
                    _document.Comment = val;
                }
                catch (Exception e)
                {
                    await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                }
                finally
                {
                    BarcodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(comment);
        });

        /// <summary>
        /// Any popups still open are popped when the page goes away, before the base handler runs.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            if (PopupNavigation.PopupStack.Count > 0)
                PopupNavigation.PopAllAsync();
            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Handles one code from Barcode. A code that contains '_' and starts with "P" is a printed
        /// label carrying a quantity and a barcode. Any other code is looked up as a delivery code
        /// first, when that setting is on, and then as an article barcode. Every path ends in
        /// ShowDetailsPopup, and lookup failures are caught below.
        /// </summary>
        public Command BarcodeCompleted => new Command(async () =>
        {
            if (string.IsNullOrEmpty(Barcode))
                return;
            try
            {
                var isDocPrinted = false;
                // Any underscore makes more than one part, so "A_B" counts as printed but "P123"
                // does not.
                if (Barcode.Split('_').Count() > 1)
                {
                    isDocPrinted = true;
                }
                if (isDocPrinted && Barcode.StartsWith("P"))
                {
                    // Example: "P2.5_5901234" loses its "P" and splits into "2.5" and "5901234".
                    // 2.5 becomes the quantity and "5901234" is the barcode looked up; parts after
                    // the second one are ignored.
                    var splitedBarcode = Barcode.Remove(0, 1).Split('_');
                    var newAmount = decimal.One;
                    // If the quantity part does not parse, in the device's culture or the invariant
                    // one, TryParse sets newAmount to zero, and ShowDetailsPopup then keeps the
                    // current Amount because it uses only values above zero.
                    if (!decimal.TryParse(splitedBarcode[0], out newAmount))
                        decimal.TryParse(splitedBarcode[0], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newAmount);
                    // The label quantity goes to ShowDetailsPopup, which copies it into Amount
                    // before the add or popup.
                    ShowDetailsPopup(await _articleService.GetArticleByBarcode(splitedBarcode[1]), newAmount);
                    return;
                }
                Article nArticle = new Article();
                // With delivery-code search on, exactly one matching delivery identifies the
                // article by its ArticleSymbol and preselects that delivery. Zero or several
                // matches fall back to treating the code as an article barcode. For example, a
                // code that matches two deliveries is looked up as a barcode.
                if (_appSettings.SearchArticleForDeliveryCode)
                {
                    var listOfArticlesDelivery = await _articleService.GetArticleForDelivery(Barcode);
                    if (listOfArticlesDelivery.Count() == 1)
                    {
                        nArticle = await _articleService.GetArticleByBarcode(listOfArticlesDelivery.First().ArticleSymbol);

                        // Quantity 0 keeps the current Amount. The delivery is preselected in the
                        // delivery-code popup, or used directly when no popup is shown and
                        // CanAddedDeliveryCode is on.
                        ShowDetailsPopup(nArticle, 0, listOfArticlesDelivery.First());


                    }
                    else
                    {
                        nArticle = await _articleService.GetArticleByBarcode(Barcode);
                        ShowDetailsPopup(nArticle);
                    }


                }
                else
                {
                    nArticle = await _articleService.GetArticleByBarcode(Barcode);
                    ShowDetailsPopup(nArticle);
                }
                
            }
            catch (Exception exception)
            {
                // Any lookup failure plays the error sound and lets the user go to the new article
                // page with the scanned barcode. An undo code from the camera that is not found
                // cancels nothing.
                IsCanceling = false;
                DependencyService.Get<IAudio>().PlaySound();
                if (await CoreMethods.DisplayAlert("Uwaga", exception.Message, "Dodaj produkt", "Ok"))
                {
                    // The new-article page receives the scanned code as its init data.
                    await CoreMethods.PushPageModel<ArticleDetailPageModel>(Barcode);
                }

                BarcodeInput.Focus();


            }

        });

        public Command Cancel => new Command(async () =>
        {
            // Canceling mode makes AddArticle negate the quantity of the code that the popup, or the
            // camera opened from it, hands back. AddArticle resets the flag in finally, so only one
            // item is canceled per popup scan; closing the popup without a code cancels nothing.
            var popup = new CancelScanningPopup();
            popup.OnBarcodeScanned += async (se, o) =>
            {
                // The lookup is awaited, so the main thread is not blocked while it runs.
                var article = await _articleService.GetArticleByBarcode(o);
                // Purchase-side documents (PZ, PW, ZD) switch to the purchase unit and divide
                // Stock by UoMPurchasePrec; for example, Stock 24 with a factor of 12 becomes 2.
                // The same conversion is repeated in ShowDetailsPopup's direct-add branches.
                if (_appSettings.UseUoMPurchase)
                {
                    if (_document.Type == DocumentType.PZ || _document.Type == DocumentType.PW || _document.Type == DocumentType.ZD)
                    {
                        article.UnitOfMeasure = article.UnitOfMeasurePurchase;
                        article.Stock = article.Stock / article.UoMPurchasePrec;
                    }
                }

                if (_appSettings.UseUoMSale)
                {
                    // Sale-side documents (WZ, RW, ZK, MM) switch to the sale unit and divide
                    // Stock by UoMSalePrec in the same way.
                    if (_document.Type == DocumentType.WZ || _document.Type == DocumentType.RW || _document.Type == DocumentType.ZK || _document.Type == DocumentType.MM)
                    {
                        article.UnitOfMeasure = article.UnitOfMeasureSale;
                        article.Stock = article.Stock / article.UoMSalePrec;
                    }
                }
                // The flag is set just before AddArticle, which negates Amount. For example, with
                // Amount 1 the item is added with -1.
                IsCanceling = true;
                AddArticle(article, Amount);
            };
            popup.OnCameraBtnClicked += async (se, o) =>
            {
                // The flag must be set before the scanner page is pushed, so that ReverseInit
                // treats the returned code as a cancellation.
                undoByCamera = true;
                await CoreMethods.PushPageModel<ScannerPageModel>(true);
            };
            await PopupNavigation.PushAsync(popup);

        });
        /// <summary>
        /// Changes Amount for the following scans. Sent documents are refused. The popup returns a
        /// quantity and an enabled flag, and only an enabled result replaces Amount.
        /// </summary>
        public Command Quantity => new Command(async () =>
        {
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja",
                    "Dokument został już wysłany. Nie można zmieniać ilości.", "ok");
                return;
            }

            var editPopup = new QuantityPopup(Amount, _appSettings.AddInInwArticleWithZeroQuantity );
            editPopup.OnOkClicked += (se, val) =>
            {
                var (quantity, isEnabled) = val;
                if (isEnabled)
                    Amount = quantity;
            };
            editPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            await PopupNavigation.PushAsync(editPopup);
        });

        /// <summary>
        /// Opens the article list with true as init data; a chosen Article returns through
        /// ReverseInit.
        /// </summary>
        public Command Article => new Command(async () =>
        {
            await CoreMethods.PushPageModel<ArticleListPageModel>(data: true);
        });

        /// <summary>
        /// After confirmation the document is removed through the service and the page is popped.
        /// On failure the error sound plays and the page stays open.
        /// </summary>
        public Command Delete => new Command(async () =>
        {
            var response = await CoreMethods.DisplayAlert(_document.Id, "Czy na pewno chcesz usunąć?", "Tak", "Nie");
            if (!response)
                return;
            try
            {
                _documentService.RemoveDocument(_document.Id);
                await CoreMethods.PopPageModel(false, true);
            }
            catch (Exception e)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "Ok");
            }
        });

        /// <summary>
        /// Sends the document after a sent-check and confirmation. The page is popped only after
        /// SendDocument completes. Timeouts and unreachable endpoints get fixed messages, and any
        /// other error shows its own message. The outer finally hides the loading overlay on every
        /// path after it was shown.
        /// </summary>
        public Command Send => new Command(async () =>
        {
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja", "Dokument został już wysłany", "ok");
                return;
            }

            var response = await CoreMethods.DisplayAlert(_document.Id, "Czy na pewno chcesz wysłać dokument?", "Tak", "Nie");
            if (!response)
                return;
            _userDialogs.ShowLoading("Wysyłanie");
            try
            {
                try
                {
                    // SendDocument is started on the thread pool and awaited, so the page waits
                    // for the result without blocking its own thread.
                    await Task.Run(async () =>
                    {
                        await _documentService.SendDocument(_document.Id);
                    });
                    await CoreMethods.PopPageModel(false, true);
                }
                catch (TimeoutException exception)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                }
                catch (EndpointNotFoundException exception)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                }
                catch (Exception exception)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", exception.Message, "Ok");
                }
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        });

        /// <summary>
        /// Builds a per-item action sheet. CanAddedDeliveryCode adds "Zmień kod dostawy". PZ and PW
        /// also offer "Zmień lokalizację", and INW omits "Zmień opis pozycji". For a sent document
        /// only an alert is shown, and action keeps CurrentNavigationServiceName, which matches no
        /// case below.
        /// </summary>
        public Command<DocumentItemViewModel> ShowContextMenu => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            var action = CurrentNavigationServiceName;
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja",
                    "Dokument został już wysłany. Nie można zmieniać nic na pozycji.", "Ok");
            }
            else if(_appSettings.CanAddedDeliveryCode)
            {
                if (_document.Type == DocumentType.PZ || _document.Type == DocumentType.PW)
                {
                    action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Usuń",
                        "Zmień ilość", "Zmień lokalizację", "Zmień kod dostawy",  "Zmień opis pozycji" ,  "Pobierz i pokaż zdjęcie");
                }
                else if (_document.Type == DocumentType.INW)
                {
                    action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Usuń",
                        "Zmień ilość", "Zmień kod dostawy", "Pobierz i pokaż zdjęcie");
                }
                else
                {
                    action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Usuń",
                        "Zmień ilość", "Zmień kod dostawy", "Zmień opis pozycji", "Pobierz i pokaż zdjęcie");
                }
            }
            else
            {
                if (_document.Type == DocumentType.PZ || _document.Type == DocumentType.PW)
                {
                    action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Usuń",
                        "Zmień ilość", "Zmień lokalizację", "Zmień opis pozycji", "Pobierz i pokaż zdjęcie");
                }
                else if (_document.Type == DocumentType.INW)
                {
                    action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Usuń",
                        "Zmień ilość", "Pobierz i pokaż zdjęcie");
                }
                else
                {
                    action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Usuń",
                        "Zmień ilość", "Zmień opis pozycji", "Pobierz i pokaż zdjęcie");
                }
            }
            // "Anuluj" and any text not listed here match no case, so nothing runs. The commands
            // were built without conditions, so CanExecute holds for a DocumentItemViewModel
            // argument.
            switch (action)
            {
                case "Usuń":
                    if (DeleteDocumentItem.CanExecute(docItem))
                        DeleteDocumentItem.Execute(docItem);
                    break;
                case "Zmień ilość":
                    if (ChangeQuantity.CanExecute(docItem))
                        ChangeQuantity.Execute(docItem);
                    break;
                case "Zmień lokalizację":
                    if (ChangeLocation.CanExecute(docItem))
                        ChangeLocation.Execute(docItem);
                    break;
                case "Zmień opis pozycji":
                    if (ChangeItemDescription.CanExecute(docItem))
                        ChangeItemDescription.Execute(docItem);
                    break;
                case "Zmień kod dostawy":
                    if (ChangeDeliveryCode.CanExecute(docItem))
                        ChangeDeliveryCode.Execute(docItem);
                    break;
                case "Pobierz i pokaż zdjęcie":
                    if (DownloadAndShowPicture.CanExecute(docItem))
                        DownloadAndShowPicture.Execute(docItem);
                    break;
            }
        });


        /// <summary>
        /// The item is passed as init data to the image page; navigation errors play the error
        /// sound and show their message.
        /// </summary>
        public Command DownloadAndShowPicture => new Command<object>(async (docItem) =>
        {
            try
            {
                await CoreMethods.PushPageModel<ArticleImagePageModel>(docItem);
            }
            catch (Exception exception)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", exception.Message, "Ok");

            }
        });

        /// <summary>
        /// The item is removed in the service first and from Items only afterwards, so a failure
        /// leaves the list as it was. The list is not reloaded, and emptiness is worked out again
        /// locally.
        /// </summary>
        public Command<DocumentItemViewModel> DeleteDocumentItem => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            var response = await CoreMethods.DisplayAlert(docItem.Article.Symbol, "Czy na pewno chcesz usunąć artykuł?",
                "Tak", "Nie");
            if (!response)
                return;
            try
            {
                _documentService.RemoveDocumentItem(_document.Id, docItem.Id);
                Items.Remove(docItem);
                IsEmpty = !Items.Any();
            }
            catch (Exception e)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
            }
            finally
            {
                BarcodeInput.Focus();
            }
        });

        /// <summary>
        /// A new quantity is saved only when it differs from the current one and the popup marks it
        /// enabled. INW documents with the zero-quantity setting accept 0; all other cases need
        /// more than 0. For example, changing 5 to 0 on a WZ is ignored, while on such an INW it is
        /// saved. Negative values are always ignored.
        /// </summary>
        public Command<DocumentItemViewModel> ChangeQuantity => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            var editPopup = new QuantityPopup(docItem.Quantity, _appSettings.AddInInwArticleWithZeroQuantity);
            editPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            editPopup.OnOkClicked += async (se, val) =>
            {
                try
                {
                    (decimal quantity, bool enabled) = val;
                    if (DocumentType.INW == _document.Type && _appSettings.AddInInwArticleWithZeroQuantity)
                    {
                        if (docItem.Quantity != quantity && quantity >= 0 && enabled)
                        {
                            _documentService.ChangeDocumentItemQuantity(docItem.Id, quantity);
                            await LoadItems();
                        }

                    }
                    else
                    {
                        if (docItem.Quantity != quantity && quantity > 0 && enabled)
                        {
                            _documentService.ChangeDocumentItemQuantity(docItem.Id, quantity);
                            await LoadItems();
                        }
                    }
                    
                }
                catch (Exception e)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                }
                finally
                {
                    BarcodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(editPopup);
        });

        /// <summary>
        /// The article's delivery stocks are fetched on the thread pool before the popup opens. The
        /// location popup is reused with a delivery-code label, and a delivery is saved only when
        /// its code differs from the item's.
        /// </summary>
        public Command<DocumentItemViewModel> ChangeDeliveryCode => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            IEnumerable<ArticleDeliveryStock> ads = new List<ArticleDeliveryStock>();
            await Task.Run(async () =>
            {
                ads = await _articleService.GetArticleDeliveryStocks(docItem.Article.Symbol);
            });
            var editPopup = new LocationPopup(docItem.DeliveryCode, "Kod dostawy:",this._document.Type, ads, _appSettings.ProxyType);
            editPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            editPopup.OnOkClicked += async (se, val) =>
            {
                try
                {
                    ArticleDeliveryStock adStock = val;
                    // A null result, no delivery chosen, changes nothing.
                    if (adStock != null && docItem.DeliveryCode != adStock.DeliveryCode)
                    {

                        _documentService.ChangeDocumentItemDeliveryCode(docItem.Id, adStock);
                        await LoadItems();
                    }

                }
                catch (Exception e)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                }
                finally
                {
                    BarcodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(editPopup);
        });

        /// <summary>
        /// Uses the same popup and stock list as ChangeDeliveryCode, but the chosen entry's
        /// DeliveryCode is taken as the new location. The article's location is updated first and
        /// then the item's, each awaited in turn, followed by a reload.
        /// </summary>
        public Command<DocumentItemViewModel> ChangeLocation => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            IEnumerable<ArticleDeliveryStock> ads = new List<ArticleDeliveryStock>();
            await Task.Run(async () =>
            {
                ads = await _articleService.GetArticleDeliveryStocks(docItem.Article.Symbol);
            });
            var editPopup = new LocationPopup(docItem.Article.Location, "Lokalizacja: ", this._document.Type, ads, _appSettings.ProxyType);
            editPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            editPopup.OnOkClicked += async (se, val) =>
            {
                try
                {
                    ArticleDeliveryStock location = val;
                    if (location != null && docItem.Article.Location != location.DeliveryCode)
                    {
                        await _articleService.UpdateArticleLocation(docItem.Article.Symbol, location.DeliveryCode, System.Threading.CancellationToken.None);
                        await _documentService.ChangeDocumentItemLocation(docItem.Id, location.DeliveryCode, System.Threading.CancellationToken.None);
                        await LoadItems();
                    }

                }
                catch (Exception e)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                }
                finally
                {
                    BarcodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(editPopup);
        });


        /// <summary>
        /// Whatever text the popup returns is saved, even if unchanged, and the list is reloaded.
        /// </summary>
        public Command<DocumentItemViewModel> ChangeItemDescription => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            var editPopup = new DescriptionPopup(docItem.Description, "Opis pozycji: ");
            editPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            editPopup.OnOkClicked += async (se, val) =>
            {
                try
                {
                    string description = val;
                    await _documentService.ChangeDocumentItemDescription(docItem.Id, description, System.Threading.CancellationToken.None);
                    await LoadItems();

                }
                catch (Exception e)
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                }
                finally
                {
                    BarcodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(editPopup);
        });

        /// <summary>
        /// Opens the camera page for a normal scan after the sent-check and a camera permission
        /// check. The code comes back through ReverseInit; undoByCamera is false here unless the
        /// cancel popup set it.
        /// </summary>
        public Command OpenScanner => new Command(async () =>
        {
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja",
                    "Dokument został już wysłany. Nie można dodawać pozycji.", "ok");
                return;
            }
            var status = await PermissionHelper.CheckPermission(Plugin.Permissions.Abstractions.Permission.Camera);
            if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Aplikacja nie ma dostępu do aparatu", "ok");
                return;
            }
            // Denied permission has already returned above, so this check always passes here.
            if (status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                await CoreMethods.PushPageModel<ScannerPageModel>(true);
        });

        /// <summary>
        /// Shows or hides the soft keyboard on the barcode entry. The IsKeyboardVisible setter also
        /// re-notifies this command.
        /// </summary>
        public Command ToggleKeyboard => new Command(() =>
        {
            if (IsKeyboardVisible)
            {
                BarcodeInput.HideKeyboard();
                IsKeyboardVisible = false;
            }
            else
            {
                BarcodeInput.ShowKeyboard();
                IsKeyboardVisible = true;
            }
        });
        /// <summary>
        /// Sent documents are refused; otherwise the same warehouse popup opens as on appearance.
        /// </summary>
        public Command ChangeWarehouses => new Command(async () =>
        {
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja",
                    "Dokument został już wysłany. Nie można zmieniać magazynu.", "ok");
                return;
            }
            ShowChooseWarehousePopup(this._document);
        });

        public Command ShowWarehouses => new Command(() =>
        {
            // Shows both warehouse values from the local view model, not from the service.
            CoreMethods.DisplayAlert("Magazyny", "Magazyn wejściowy:\n" + _document.WarehouseIn+"\n Magazyn wyjściowy:\n" + _document.WarehouseOut, "ok");
        });
        

        /// <summary>
        /// Fetches the stored document on the thread pool and maps its items to view models. Items
        /// are sorted newest first by Timestamp when either the add-at-top or the
        /// sum-to-one-position setting is on, and kept in stored order otherwise. On failure the
        /// error is shown and Items keeps its previous collection. IsEmpty and focus are updated on
        /// every path.
        /// </summary>
        private async Task LoadItems()
        {
            try
            {
                _userDialogs.ShowLoading("Ładowanie");
                await Task.Run(async () =>
                {
                    var document = await _documentService.GetDocumentDetails(_document.Id);
                    if (_dataService.IsArticleAddedAtTheTop() || _dataService.IsSumArticlesToOnePosition())
                    {
                        Items = _mapper.Map<ObservableCollection<DocumentItemViewModel>>(document.Items.OrderByDescending(x => x.Timestamp));
                    }
                    else
                    {
                        Items = _mapper.Map<ObservableCollection<DocumentItemViewModel>>(document.Items);
                    }
                    

                });
            }
            catch (Exception e)
            {
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
            if (!Items.Any())
            {
                IsEmpty = true;
                BarcodeInput.Focus();
            }
            else
            {
                IsEmpty = false;
                BarcodeInput.Focus();
            }
            
        }

        /// <summary>
        /// Adds an article to the document, subtracting when IsCanceling is set. For example,
        /// Amount 3 in canceling mode is sent as -3. A null article only shows a "not found"
        /// message. Every path past the sent-check ends with IsCanceling reset, so a cancellation
        /// applies to a single add.
        /// </summary>
        private async void AddArticle(Article article, decimal amount, ArticleDeliveryStock DeliveryCode = null)
        {
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja",
                    "Dokument został już wysłany. Nie można dodawać pozycji.", "ok");
                return;
            }

            // The sign is applied before the try, so the null-article path also resets IsCanceling
            // in finally.
            amount = IsCanceling ? decimal.Negate(amount) : amount;
            try
            {
                if (article == null)
                {
                    await CoreMethods.DisplayAlert("Informacja", "Podany kod kreskowy nie istnieje", "ok");
                    return;
                }

                await _articleService.AddArticleToDocument(_document.Id, article, amount, DeliveryCode);
                // Amount returns to 1 only after a successful add; after a failure the chosen
                // quantity stays for the next attempt.
                Amount = decimal.One;
                await LoadItems();

                if (_appSettings.SoundAfterAddedArticle)
                {
                    DependencyService.Get<IAudio>().PlayAudioFile("good.wav");
                }
            }
            catch (Exception e)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                BarcodeInput.Focus();
            }
            finally
            {
                IsCanceling = false;
            }
        }

        /// <summary>
        /// Gets stock levels for the configured MagName once, then checks every item against that
        /// list by article symbol and updates an item's stored stock when it differs. An exception
        /// stops the loop, and items updated before it keep their new stock. RotationDegrees is 180
        /// for the run and back to 0 afterwards, and the list is reloaded in every case.
        /// </summary>
        public Command SynchronizeStocks => new Command(async () =>
        {
            Exception error = null;
            try
            {
                RotationDegrees = 180;
                var stocks = await _articleService.GetStocksForArticles(_appSettings.MagName);
                foreach (var item in Items)
                {
                    var document = await _articleService.GetArticleForRefreshing(item.Article.Symbol);
                    var newItem = stocks.FirstOrDefault(x => x.ArticleSymbol == item.Article.Symbol);

                    if (document != null && newItem != null)
                    {
                        // IsUpdated is overwritten for each matched item, so afterwards it
                        // reflects only the last item compared.
                        IsUpdated = newItem.Stock != item.Article.Stock;
                        if (IsUpdated)
                            await _documentService.UpdateArticleStockInDocumentItem(item.Id, newItem.Stock, System.Threading.CancellationToken.None);
                    }
                }
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                // A failed refresh is shown instead of the toast.
                if (error == null)
                    DependencyService.Get<IMessage>().MakeToast("Zaktualizowano stany magazynowe");
                else
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", error.Message, "Ok");
                }
                RotationDegrees = 0;
                await LoadItems();
            }

           
            
        });

        /// <summary>
        /// Decides how a found article is added. With details enabled and no cancellation, a popup
        /// lets the user confirm the quantity: the delivery-code popup when CanAddedDeliveryCode is
        /// on, otherwise the plain one. In canceling mode, or with details off, the article is
        /// converted to the document's unit and added at once with Amount. For example, an undo
        /// scan with details on still skips the popup and subtracts Amount.
        /// </summary>
        private async void ShowDetailsPopup(Article article, decimal QuantityFromBarcode = 0,ArticleDeliveryStock delivery = null)
        {

            // A quantity from a printed label replaces Amount when it is above zero.
            if (QuantityFromBarcode > decimal.Zero)
            {
                Amount = QuantityFromBarcode;
            }
            if (IsShowDetailsEnabled && !IsCanceling)
            {
                if (_appSettings.CanAddedDeliveryCode)
                {
                    IEnumerable<ArticleDeliveryStock> ads = new List<ArticleDeliveryStock>();
                    await Task.Run(async () =>
                    {
                        ads = await _articleService.GetArticleDeliveryStocks(article.Symbol);
                    });
                    // The popup gets the current Amount, the stock list, the preselected delivery
                    // and the unit and expiry settings. Its OK result carries the quantity and
                    // delivery that are actually added.
                    var detailsPopup = new ArticleDetailsWithDeliveryCodePopup(article, Amount,
                        _appSettings.AddInInwArticleWithZeroQuantity, "", ads, _document.Type, _appSettings.ProxyType,
                        delivery, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase, _appSettings.AddExpirationDateToDeliveryCode, _appSettings.SetMAXDeliveryInNewDoc);
                    detailsPopup.OnOkClicked += (se, val) =>
                    {
                        var (quantity, deliveryCode, enabled) = val;
                        if (enabled)
                            AddArticle(article, quantity, deliveryCode);
                    };
                    detailsPopup.OnCancelClicked += (se, val) =>
                    {
                        BarcodeInput.Focus();
                    };
                    await PopupNavigation.PushAsync(detailsPopup);
                }
                else
                {
                    var detailsPopup = new ArticleDetails(article, Amount, _appSettings.AddInInwArticleWithZeroQuantity, _document.Type, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase);
                    detailsPopup.OnOkClicked += (se, val) =>
                    {
                        var (quantity, enabled) = val;
                        if (enabled)
                            AddArticle(article, quantity);
                    };
                    detailsPopup.OnCancelClicked += (se, val) =>
                    {
                        BarcodeInput.Focus();
                    };
                    await PopupNavigation.PushAsync(detailsPopup);
                }
            }
            else
            {
                // A preselected delivery is used only when delivery codes are enabled; otherwise
                // the article is added without one.
                if (_appSettings.CanAddedDeliveryCode && delivery != null)
                {

                    if (_appSettings.UseUoMPurchase)
                    {
                        if (_document.Type == DocumentType.PZ || _document.Type == DocumentType.PW || _document.Type == DocumentType.ZD)
                        {
                            article.UnitOfMeasure = article.UnitOfMeasurePurchase;
                            article.Stock = article.Stock / article.UoMPurchasePrec;
                        }
                    }

                    if (_appSettings.UseUoMSale)
                    {
                        if (_document.Type == DocumentType.WZ || _document.Type == DocumentType.RW || _document.Type == DocumentType.ZK || _document.Type == DocumentType.MM)
                        {
                            article.UnitOfMeasure = article.UnitOfMeasureSale;
                            article.Stock = article.Stock / article.UoMSalePrec;
                        }
                    }
                    AddArticle(article, Amount, delivery);
                }
                else
                {
                    if (_appSettings.UseUoMPurchase)
                    {
                        if (_document.Type == DocumentType.PZ || _document.Type == DocumentType.PW || _document.Type == DocumentType.ZD)
                        {
                            article.UnitOfMeasure = article.UnitOfMeasurePurchase;
                            article.Stock = article.Stock / article.UoMPurchasePrec;
                        }
                    }

                    if (_appSettings.UseUoMSale)
                    {
                        if (_document.Type == DocumentType.WZ || _document.Type == DocumentType.RW || _document.Type == DocumentType.ZK || _document.Type == DocumentType.MM)
                        {
                            article.UnitOfMeasure = article.UnitOfMeasureSale;
                            article.Stock = article.Stock / article.UoMSalePrec;
                        }
                    }
                    AddArticle(article, Amount);
                }
                
                
            }
        }

        /// <summary>
        /// Reloads settings, builds the warehouse name list and opens the matching popup. Without
        /// BaselinkerProxy the names come from GetWarehousesName. With it, MM takes the inventory
        /// warehouse names into the two-warehouse popup. ZD and ZK take them into a
        /// single-warehouse popup whose choice is stored as both in and out, and the method returns
        /// early. Other BaselinkerProxy types open the two-warehouse popup with an empty list.
        /// </summary>
        private async void ShowChooseWarehousePopup(DocumentViewModel document)
        {
            _appSettings.Read();

            var warehouses = new List<string>();
            if (_appSettings.ProxyType != "BaselinkerProxy")
            {
                warehouses = _clientService.GetWarehousesName();
            }
            if (_appSettings.ProxyType == "BaselinkerProxy" && _document.Type == DocumentType.MM)
            {
                var warehouseList = _clientService.GetInventoryWarehouses();
                foreach (var warehouse in warehouseList)
                {
                    warehouses.Add(warehouse.name);
                }
            }
            if (_appSettings.ProxyType == "BaselinkerProxy")
            {
                if (_document.Type == DocumentType.ZD || _document.Type == DocumentType.ZK)
                {
                    var warehouseList = _clientService.GetInventoryWarehouses();
                    foreach (var warehouse in warehouseList)
                    {
                        warehouses.Add(warehouse.name);
                    }

                    var popup = new ChooseWarehousePopup(warehouses, document);
                    popup.OnOkClicked += (se, val) =>
                    {
                        var warehouse = val.Item1;
                        if (warehouse != null)
                        {
                            // A single chosen warehouse is saved as both input and output, but
                            // only WarehouseOut is copied to the local view model.
                            _documentService.SetWarehouses(document.Id, warehouse, warehouse);
                            document.WarehouseOut = warehouse;
                        }

                    };
                    popup.OnCancelClicked += (se, val) =>
                    {
                        BarcodeInput.Focus();
                    };
                    await PopupNavigation.PushAsync(popup);
                    return;
                }
            }

            var warehousesPopup = new ChooseWarehousesPopup(warehouses, document);
            warehousesPopup.OnOkClicked += (se, val) =>
            {
                var (warehouseIn, warehouseOut) = val;
                // Both warehouses must be chosen. The service is updated first and the local view
                // model only afterwards.
                if (warehouseIn != null && warehouseOut != null)
                {
                    _documentService.SetWarehouses(document.Id, warehouseIn, warehouseOut);
                    document.WarehouseIn = warehouseIn;
                    document.WarehouseOut = warehouseOut;
                }
            };
            warehousesPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            await PopupNavigation.PushAsync(warehousesPopup);
        }


    }
}
