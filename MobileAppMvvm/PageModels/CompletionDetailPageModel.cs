/*
 * Drives the picking screen for one document. It lists the order lines that GetLackItems reports
 * against the stored document, resolves scanned or typed codes to articles through the article
 * service, records each add with AddArticleToOrder and then reloads the list. Init takes a
 * DocumentViewModel, builds the toolbar and calls LoadItems. A code then flows BarcodeCompleted,
 * ShowDetailsPopup (optionally a details popup), AddArticle and LoadItems, which recomputes
 * IsEmpty and may start Send. Amount is the shared quantity for the next add, IsCanceling makes
 * that add negative, and values returned by child pages (a string, a Contractor or an Article)
 * arrive through ReverseInit.
 */
using Acr.UserDialogs;
using AutoMapper;
using CommonM.Models;
using MobileAppMvvm.Helpers;
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using FreshMvvm;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;
using MobileAppMvvm.Models;
using MobileAppMvvm.Interfaces;
using System.ServiceModel;
using MobileAppMvvm.Pages.UserControls.Entry;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions.Abstractions;

namespace MobileAppMvvm.PageModels
{
    /// <summary>
    /// Uses the FreshMvvm lifecycle. Init receives the pushed data, ReverseInit receives what a
    /// popped child page hands back, and CoreMethods does all navigation and alerts. Every command
    /// property builds a new Command on each read.
    /// </summary>
    public class CompletionDetailPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Set only in Init when the init data is a DocumentViewModel. The commands and helpers
        /// that read it assume Init has already run with such data.
        /// </summary>
        private DocumentViewModel _document;
        private readonly IUserDialogs _userDialogs;
        private readonly IDataService _dataService;
        private readonly IOrderService _orderService;
        private readonly IArticleService _articleService;
        private readonly IDocumentService _documentService;
        private readonly AppSettings _appSettings;
        private readonly IMapper _mapper;
        private readonly IClientService _clientService;

        private bool _isEmpty;
        /// <summary>
        /// Backing field for IsCanceling. While true, the next AddArticle negates its amount;
        /// AddArticle's finally block resets it.
        /// </summary>
        private bool _isCanceling;
        /// <summary>
        /// Set when the camera is opened from the cancel popup. ReverseInit copies it into
        /// IsCanceling for the code that comes back, and ViewIsAppearing clears it.
        /// </summary>
        private bool _undoByCamera;
        private bool _isKeyboardVisible;
        private bool _isShowKeyboardEnabled;
        private int _rotationDegrees;
        private bool _isUpdated;
        /// <summary>
        /// Read once in the constructor, so a change to this setting only affects page models
        /// created afterwards.
        /// </summary>
        private readonly bool _isShowDetailsEnabled;
        /// <summary>
        /// Default text for the empty list. Init appends the document's extra fields to it, each on
        /// a new line.
        /// </summary>
        private string _emptyListText = "Kompletacja zakończona.\r\nMożesz teraz wysłać dokument.";
        private string _barcode = null;
        /// <summary>
        /// Quantity used for the next add when no popup changes it. It starts at 1 and AddArticle
        /// sets it back to 1 after a successful add.
        /// </summary>
        private decimal _amount = 1;
        private bool _isSent;

        /// <summary>
        /// Looks the entry up on the current page at every access rather than caching it. It relies
        /// on the page defining an element with that exact name.
        /// </summary>
        public CustomEntry BarcodeInput => CurrentPage.FindByName<CustomEntry>("BarcodeInput");

        public string EmptyListText
        {
            get => _emptyListText;
            set
            {
                if (string.Equals(_emptyListText, value, StringComparison.Ordinal))
                    return;

                _emptyListText = value;
                RaisePropertyChanged(nameof(EmptyListText));
            }
        }
        public bool IsEmpty
        {
            get => _isEmpty;
            set
            {
                if (_isEmpty == value)
                    return;

                _isEmpty = value;
                RaisePropertyChanged(nameof(IsEmpty));
            }
        }
        public bool IsCanceling
        {
            get => _isCanceling;
            set
            {
                if (_isCanceling == value)
                    return;

                _isCanceling = value;
                RaisePropertyChanged(nameof(IsCanceling));
            }
        }
        public bool IsShowDetailsEnabled => _isShowDetailsEnabled;
        public bool IsKeyboardVisible
        {
            get => _isKeyboardVisible;
            set
            {
                if (_isKeyboardVisible == value)
                    return;

                _isKeyboardVisible = value;
                // Also raises a change for ToggleKeyboard, so anything bound to that command
                // property reads its getter again and receives a fresh Command.
                RaisePropertyChanged("ToggleKeyboard");
                RaisePropertyChanged(nameof(IsKeyboardVisible));
            }
        }
        public bool IsShowKeyboardEnabled
        {
            get => _isShowKeyboardEnabled;
            set
            {
                if (_isShowKeyboardEnabled == value)
                    return;

                _isShowKeyboardEnabled = value;
                RaisePropertyChanged(nameof(IsShowKeyboardEnabled));
            }
        }
        public int RotationDegrees
        {
            get => _rotationDegrees;
            set
            {
                if (_rotationDegrees == value)
                    return;

                _rotationDegrees = value;
                RaisePropertyChanged(nameof(RotationDegrees));
            }
        }
        public bool IsUpdated
        {
            get => _isUpdated;
            set
            {
                if (_isUpdated == value)
                    return;

                _isUpdated = value;
                RaisePropertyChanged(nameof(IsUpdated));
            }
        }
        public string Barcode
        {
            get => _barcode;
            set
            {
                // An ordinal compare means that setting the same code again raises nothing. For
                // that reason ReverseInit runs BarcodeCompleted explicitly instead of relying on
                // this setter.
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                    return;

                _barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }
        public decimal Amount
        {
            get => _amount;
            set
            {
                if (decimal.Equals(_amount, value))
                    return;

                _amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }
        public bool IsSent
        {
            get { return _isSent; }
            set
            {
                if (_isSent == value)
                    return;

                _isSent = value;
                RaisePropertyChanged(nameof(IsSent));
            }
        }
        /// <summary>
        /// LoadItems replaces the whole collection rather than editing it. Equals here compares
        /// references, so every reload raises a change.
        /// </summary>
        public ObservableCollection<DocumentItemViewModel> Items
        {
            get => _items;
            set
            {
                if (Equals(_items, value))
                    return;

                _items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }
        /// <summary>
        /// Starts as an empty collection, so bindings and the BarcodeCompleted lookup have a
        /// non-null list before the first load completes.
        /// </summary>
        private ObservableCollection<DocumentItemViewModel> _items = new ObservableCollection<DocumentItemViewModel>();

        /// <summary>
        /// Settings are fetched and Read() is called on them before any other member uses them. The
        /// two display flags are also taken from the data service once, here.
        /// </summary>
        public CompletionDetailPageModel(IUserDialogs userDialogs, IDataService dataService, IOrderService orderService, IMapper mapper, IArticleService articleService, IDocumentService documentService, ISettingsService settingsService, IClientService clientService)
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

            _isShowDetailsEnabled = _dataService.IsShowDetailsEnabled();
            IsShowKeyboardEnabled = _dataService.IsShowVirtualKeyboardEnabled();
            // Goes through the property so that the initial keyboard state raises notifications.
            // Visibility starts equal to the virtual-keyboard option.
            IsKeyboardVisible = IsShowKeyboardEnabled;
        }

        /// <summary>
        /// Runs only when the data is a DocumentViewModel. The order matters: _document must be set
        /// before ToolbarOptions, which reads its IsSent and Type, and before LoadItems, which uses
        /// its Id.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            if (initData is DocumentViewModel document)
            {
                CurrentPage.Title = document.Id;
                _document = document;
                IsSent = document.IsSent;
                if (!string.IsNullOrEmpty(document.ExtraField1))
                {
                    // For example, with both extra fields set, the text becomes the default, then
                    // a line with ExtraField1, then a line with ExtraField2.
                    EmptyListText = EmptyListText + "\r\n" + document.ExtraField1;
                }
                if (!string.IsNullOrEmpty(document.ExtraField2))
                {
                    EmptyListText = EmptyListText + "\r\n" + document.ExtraField2;
                }
                ToolbarOptions();
                await LoadItems();
            }
        }

        /// <summary>
        /// Dispatches on the type of the returned value. A string is a camera code and is treated
        /// like a typed scan. A Contractor is written onto the document, which is stored again
        /// through AddDocument. An Article goes to the details popup as if it had been scanned.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);

            if (returnedData is string stringData)
            {
                // A code from a camera opened through the cancel popup becomes an undo. A code
                // from OpenScanner leaves this false.
                IsCanceling = _undoByCamera;
                Barcode = stringData;
                // The Barcode setter does not trigger processing, so the command is run directly
                // with the new code.
                BarcodeCompleted.Execute(null);
            }
            else if (returnedData is Contractor contractor)
            {
                _document.ContractorId = contractor.Id;
                _document.ContractorName = contractor.Name;
                _documentService.AddDocument(_document);
            }
            else if (returnedData is Article article)
            {
                // Uses the current Amount and no preselected delivery, the same as a plain barcode
                // scan.
                ShowDetailsPopup(article);
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Back from the camera, with or without a code: the next camera code is a normal scan.
            _undoByCamera = false;
            // Puts input focus back on the barcode entry whenever the page shows again.
            BarcodeInput.Focus();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Closes any popups still open so they do not stay on screen over the page that comes
            // next. The returned task is not awaited.
            if (PopupNavigation.PopupStack.Count > 0)
                PopupNavigation.PopAllAsync();

            base.ViewIsDisappearing(sender, e);
        }

        /// <summary>
        /// Two lookup strategies, chosen by ProxyType. The Baselinker proxy matches the code only
        /// against the items already loaded on this page, while every other proxy asks the article
        /// service. Any exception ends in the catch block below.
        /// </summary>
        public Command BarcodeCompleted => new Command(async () => 
        {
            if (string.IsNullOrEmpty(Barcode))
                return;

            try
            {
                if (_appSettings.ProxyType == "BaselinkerProxy")
                {
                    // Matches on either the primary barcode or the symbol. SingleOrDefault throws
                    // when two loaded items match, and that exception, like the not-found one
                    // below, ends in the catch block's alert.
                    DocumentItemViewModel docItem = Items.SingleOrDefault(x => x.Article.PrimaryBarcode.Equals(Barcode) || x.Article.Symbol.Equals(Barcode));

                    if (docItem == null)
                        throw new Exception("Nie znaleziono towaru o podanym kodzie kreskowym");

                    // Only these four fields are copied into the Article handed to the popup and
                    // to AddArticle.
                    var article = new Article
                    {
                        Id = docItem.Article.Id,
                        Name = docItem.Article.Name,
                        PrimaryBarcode = docItem.Article.PrimaryBarcode,
                        Symbol = docItem.Article.Symbol
                    };
                    await ShowDetailsPopup(article);
                }
                else
                {
                    // True when the code contains an underscore. Only such codes that also start
                    // with P are read as quantity codes. Other underscore codes fall through to
                    // the normal lookup.
                    if (Barcode.Split('_').Count() > 1)
                    {
                        if (Barcode.StartsWith("P"))
                        {
                            // Example: P5_12345 loses its P to give 5_12345, which splits into 5
                            // and 12345. The quantity is 5, the article is looked up by 12345, and
                            // the popup opens with Amount 5.
                            var barcode = Barcode.Remove(0, 1);
                            char[] delimiterChars = { '_' };
                            string[] barcodeParts = barcode.Split(delimiterChars);

                            // TryParse always assigns its out value, so this initial 1 is replaced
                            // whatever the parse result.
                            decimal newAmount = 1;
                            // If the quantity part does not parse, in the device's culture or
                            // the invariant one, TryParse leaves newAmount at 0. ShowDetailsPopup
                            // then keeps the current Amount.
                            if (!decimal.TryParse(barcodeParts[0], out newAmount))
                                decimal.TryParse(barcodeParts[0], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newAmount);

                            // If the quantity part is the last segment, barcodeParts[1] does not exist
                            // and the lookup fails. That failure surfaces through the catch below as
                            // an error alert with a sound.
                            var art = await _articleService.GetArticleByBarcode(barcodeParts[1]);
                            await ShowDetailsPopup(art, newAmount);
                            // Stops here so the quantity code is not looked up a second time as a
                            // plain barcode.
                            return;
                        }
                    }
                    Article article = new Article();
                    // With this setting on, the code is first tried as a delivery code. Exactly
                    // one match fetches that record's article by its ArticleSymbol and preselects
                    // the record in the popup. Zero or several matches fall back to treating the
                    // code as an article barcode.
                    if (_appSettings.SearchArticleForDeliveryCode)
                    {
                        var listOfArticlesDelivery = await _articleService.GetArticleForDelivery(Barcode);
                        if (listOfArticlesDelivery.Count() == 1)
                        {
                            article = await _articleService.GetArticleByBarcode(listOfArticlesDelivery.First().ArticleSymbol);
                            ArticleDeliveryStock articleDeliveryStock = listOfArticlesDelivery.First();
                            // Passes 0 as the barcode quantity so that Amount stays as it is.
                            await ShowDetailsPopup(article, 0, articleDeliveryStock);
                        }
                        else
                        {
                            article = await _articleService.GetArticleByBarcode(Barcode);
                            await ShowDetailsPopup(article);
                        }
                    }
                    else
                    {
                        article = await _articleService.GetArticleByBarcode(Barcode);
                        await ShowDetailsPopup(article);
                    }
                }
            }
            catch (Exception ex)
            {
                // An undo code from the camera that is not found cancels nothing.
                IsCanceling = false;
                // Plays the error sound, shows the message and puts focus back so the next scan
                // can follow straight away.
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                BarcodeInput.Focus();
            }
        });

        /// <summary>
        /// Fetches the order and the document on a background thread, lets the order compute its
        /// completed items against the document, and shows them in a popup.
        /// </summary>
        public Command ShowCompleted => new Command(async () =>
        {
            IEnumerable<DocumentItem> completedItemList = new List<DocumentItem>();
            try
            {
                _userDialogs.ShowLoading("Ładowanie");

                await Task.Run(async () =>
                {
                    var order = await _orderService.GetOrderDetails(_document.Id);
                    var document = await _documentService.GetDocumentDetails(_document.Id);
                    completedItemList = order.GetCompletedItems(document);
                    _userDialogs.HideLoading();
                });
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
            // After a failed fetch the variable still holds the initial empty list, so the popup
            // opens with no rows once the alert is closed. Only a null from GetCompletedItems
            // skips the popup.
            if (completedItemList != null)
            {
                var completionListPopup = new CompletionListPopup(completedItemList);
                completionListPopup.OnCancelClicked += (se, val) =>
                {
                    BarcodeInput.Focus();
                };
                await PopupNavigation.PushAsync(completionListPopup);
            }
        });

        public Command SetComment => new Command(async () =>
        {
            // The popup is prefilled with the stored comment and also receives the document's sent
            // flag.
            var commentPopup = new CommentPopup(_document.Comment, _document.IsSent);
            commentPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            commentPopup.OnOkClicked += async (se, val) =>
            {
                try
                {
                    // The service is updated first and the local copy afterwards, so the local
                    // comment changes only if the service call does not throw.
                    _documentService.ChangeDocumentComment(_document.Id, val);
                    _document.Comment = val;
                }
                catch (Exception ex)
                {
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "ok");
                }
                finally
                {
                    BarcodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(commentPopup);
        });

        public Command Cancel => new Command(async () =>
        {
            // Each use of the toolbar item builds a fresh popup with its own handlers.
            var cancelPopup = new CancelScanningPopup();
            // Scans made in the cancel popup use the same delivery-code-first lookup as normal
            // scans. They go straight to AddArticle, where IsCanceling negates the amount. A
            // failure ends the handler without a message and leaves the page in normal mode, as
            // closing the popup without a code does.
            cancelPopup.OnBarcodeScanned += async (se, o) =>
            {
                Article article = new Article();
                // Set before the lookup so that AddArticle negates the amount. If the lookup
                // throws, the catch clears it again.
                IsCanceling = true;
                try
                {
                    if (_appSettings.SearchArticleForDeliveryCode)
                    {
                        var listOfArticlesDelivery = await _articleService.GetArticleForDelivery(o);
                        if (listOfArticlesDelivery.Count() == 1)
                        {
                            article = await _articleService.GetArticleByBarcode(listOfArticlesDelivery.First().ArticleSymbol);
                            // Uses the current Amount (1 unless the Quantity popup changed it) and
                            // skips the details popup. The matched delivery record is not passed
                            // on, unlike in the normal scan path.
                            AddArticle(article, Amount);
                        }
                        else
                        {
                            article = await _articleService.GetArticleByBarcode(o);
                            AddArticle(article, Amount);
                        }
                    }
                    else
                    {
                        article = await _articleService.GetArticleByBarcode(o);
                        AddArticle(article, Amount);
                    }
                }
                catch { IsCanceling = false; }
            };
            // The camera path returns its result through ReverseInit, as a string, which sets
            // IsCanceling for that one code; leaving the camera without a code cancels nothing.
            cancelPopup.OnCameraBtnClicked += async (se, o) =>
            {
                _undoByCamera = true;
                await CoreMethods.PushPageModel<ScannerPageModel>();
            };
            await PopupNavigation.PushAsync(cancelPopup);
        });

        /// <summary>
        /// A tapped list row is completed through ClickedPopup, starting from that row's quantity
        /// and carrying its PozycjaId so that the add targets that line.
        /// </summary>
        public Command<DocumentItemViewModel> CompleteItem => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            try
            {
                await ClickedPopup(docItem.Article, docItem.Quantity, docItem.PozycjaId);
            }
            catch (Exception ex)
            {
                // Loading is hidden here and again in finally, for any loading indicator left on
                // screen by the calls above.
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        });
        /// <summary>
        /// Adds items to the page's existing toolbar without clearing it first. A sent document
        /// whose removal-after-send setting is off gets only Delete. Every other case gets plain
        /// Send, the type-specific Send variants that are allowed, Baselinker status items, Delete
        /// and Cancel.
        /// </summary>
        public void ToolbarOptions()
        {
            List<CompletationStatuses> completationStatuses = new List<CompletationStatuses>();

            if (_appSettings.ProxyType == "BaselinkerProxy")
            {
                // Statuses are fetched only for the Baselinker proxy. Otherwise the list stays
                // empty, and the loop further down is guarded by the same check anyway.
                completationStatuses = _clientService.GetCompletationStatuses();
            }
            // All send variants share the Send command and differ only in CommandParameter. An
            // empty string means a plain send.
            var itemSend = new ToolbarItem
            {
                Text = "Wyślij",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = ""
            };
            var sendWZ = new ToolbarItem
            {
                Text = "Zrealizuj jako WZ",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "WZ"
            };
            var sendWZv = new ToolbarItem
            {
                Text = "Zrealizuj jako WZv",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "WZV"
            };
            var sendFS = new ToolbarItem
            {
                Text = "Zrealizuj jako FS",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "FS"
            };
            var sendPA = new ToolbarItem
            {
                Text = "Zrealizuj jako PA",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "PA"
            };
            var sendPZ = new ToolbarItem
            {
                Text = "Zrealizuj jako PZ",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "PZ"
            };
            var sendPZv = new ToolbarItem
            {
                Text = "Zrealizuj jako PZv",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "PZV"
            };
            var sendFZ = new ToolbarItem
            {
                Text = "Zrealizuj jako FZ",
                Order = ToolbarItemOrder.Secondary,
                Command = Send,
                CommandParameter = "FZ"
            };
            var remove = new ToolbarItem
            {
                Text = "Usuń",
                Order = ToolbarItemOrder.Secondary,
                Command = Delete
            };
            var cancel = new ToolbarItem
            {
                Text = "Anuluj skanowanie",
                Command = Cancel,
                Order = ToolbarItemOrder.Secondary
            };

            // When removal after sending is on, a sent document still gets the full set of items.
            if (!_appSettings.RemoveCompletedDocumentAfterSent && _document.IsSent)
            {
                CurrentPage.ToolbarItems.Add(remove);
            }
            else
            {
                CurrentPage.ToolbarItems.Add(itemSend);
                // The conversion variants need ChangeDocumentStatus plus the per-type flag. Only
                // ZK and ZD documents have variants.
                if (_appSettings.ChangeDocumentStatus)
                {
                    if (_document.Type == DocumentType.ZK)
                    {
                        if (_appSettings.UPS_CanCompleteZKasWZ)
                        {
                            CurrentPage.ToolbarItems.Add(sendWZ);
                        }
                        if (_appSettings.UPS_CanCompleteZKasWZv)
                        {
                            CurrentPage.ToolbarItems.Add(sendWZv);
                        }
                        if (_appSettings.UPS_CanCompleteZKasFS)
                        {
                            CurrentPage.ToolbarItems.Add(sendFS);
                        }
                        if (_appSettings.UPS_CanCompleteZKasPA)
                        {
                            CurrentPage.ToolbarItems.Add(sendPA);
                        }
                    }
                    else if (_document.Type == DocumentType.ZD)
                    {
                        if (_appSettings.UPS_CanCompleteZDasFZ)
                        {
                            CurrentPage.ToolbarItems.Add(sendFZ);
                        }
                        if (_appSettings.UPS_CanCompleteZDasPZ)
                        {
                            CurrentPage.ToolbarItems.Add(sendPZ);
                        }
                        if (_appSettings.UPS_CanCompleteZDasPZv)
                        {
                            CurrentPage.ToolbarItems.Add(sendPZv);
                        }
                    }
                }

                if (_appSettings.ProxyType == "BaselinkerProxy")
                {
                    foreach (var item in completationStatuses)
                    {
                        // Each status becomes its own send item. Send converts an int parameter to
                        // a string and casts any other parameter to string.
                        var sendDocWithStatus = new ToolbarItem
                        {
                            Text = item.StatusLabel,
                            Order = ToolbarItemOrder.Secondary,
                            Command = Send,
                            CommandParameter = item.Id
                        };
                        CurrentPage.ToolbarItems.Add(sendDocWithStatus);
                    }
                }
                CurrentPage.ToolbarItems.Add(remove);
                CurrentPage.ToolbarItems.Add(cancel);
            }
        }
        /// <summary>
        /// Asks for confirmation, removes the order through the order service and closes the page.
        /// On failure the page stays open and shows the error.
        /// </summary>
        public Command Delete => new Command(async () =>
        {
            if (!await CoreMethods.DisplayAlert(_document.Id, "Czy na pewno chcesz usunąć?", "Tak", "Nie"))
                return;

            try
            {
                await _orderService.RemoveOrder(_document.Id);
                await CoreMethods.PopPageModel();
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
        });
        /// <summary>
        /// Steps in order: mark the document completed when nothing is left, refuse an incomplete
        /// document if the setting requires it, confirm, then send in the background and pop the
        /// page. Each failure plays the error sound and shows a message; the page stays open.
        /// </summary>
        public Command Send => new Command(async (realizeAs) =>
        {
            if (IsEmpty)
            {
                // Runs before the check and before confirmation, so an empty document is marked
                // completed even if the user then declines to send.
                _documentService.SetCompleted(_document.Id);
            }
            // With this setting on, a document with remaining items cannot be sent at all.
            if (_appSettings.SendOnlyAllCompletedDoc && !IsEmpty)
            {
                await CoreMethods.DisplayAlert("Uwaga", "Nie można wysłac nieskompletowanego dokumentu.", "ok");
                return;
            }
            if (!await CoreMethods.DisplayAlert(_document.Id, "Czy na pewno chcesz wysłać dokument?", "Tak", "Nie"))
                return;

            _userDialogs.ShowLoading("Wysyłanie");
            try
            {
                await Task.Run(async () =>
                {
                    if (IsEmpty)
                    {
                        _documentService.SetCompleted(_document.Id);
                    }
                    // Because both operands are typed as object, this compares references. It
                    // matches the literal FS set on the toolbar item, since identical string
                    // literals share one instance; an equal string built at run time would not
                    // match.
                    if (_appSettings.ProxyType == "BaselinkerProxy" && realizeAs == (object)"FS")
                    {
                        _documentService.SetInvoiceId(_document.Id, "FS");
                    }
                    if (realizeAs is int)
                    {
                        // An int parameter is turned into its string form before being sent.
                        await _orderService.SendOrder(_document.Id, Convert.ToString(realizeAs));
                    }
                    else
                    {
                        await _orderService.SendOrder(_document.Id, (String)realizeAs);
                    }
                });
                // Hands the document back to the previous page's ReverseInit and pops without
                // modal navigation.
                await CoreMethods.PopPageModel(_document, false);
            }
            catch (TimeoutException)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
            }
            catch (EndpointNotFoundException)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        });
        /// <summary>
        /// Changes only the quantity for the next add. It is set when the popup reports a true
        /// result, and AddArticle resets it to 1 after a successful add.
        /// </summary>
        public Command Quantity => new Command(async () =>
        {
            var qntPopup = new QuantityPopup(Amount, _appSettings.AddInInwArticleWithZeroQuantity);
            qntPopup.OnOkClicked += (se, val) =>
            {
                (var q, var result) = val;

                // A false result keeps the old Amount. Only Cancel returns focus to the barcode
                // entry.
                if (result)
                {
                    Amount = q;
                }

            };
            qntPopup.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            await PopupNavigation.PushAsync(qntPopup);
        });

        /// <summary>
        /// Opens the camera only when permission is granted. The scanned string comes back through
        /// ReverseInit as a normal scan, because _undoByCamera is not set here.
        /// </summary>
        public Command OpenScanner => new Command(async () =>
        {
            PermissionStatus status = await PermissionHelper.CheckPermission(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Aplikacja nie ma dostępu do aparatu", "ok");
            }
            if (status == PermissionStatus.Granted)
                await CoreMethods.PushPageModel<ScannerPageModel>();
        });

        /// <summary>
        /// Shows or hides the soft keyboard on the barcode entry and keeps IsKeyboardVisible in
        /// step with it.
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
        /// Rebuilds the list from the services on a background thread, then replaces Items and
        /// recomputes IsEmpty. When nothing is left it plays a sound and may start Send. A failed
        /// load shows an alert and returns before IsEmpty is touched.
        /// </summary>
        private async Task LoadItems()
        {
            try
            {
                _userDialogs.ShowLoading("Ładowanie");

                ObservableCollection<DocumentItemViewModel> items = null;
                await Task.Run(async () =>
                {
                    var order = await _orderService.GetOrderDetails(_document.Id);
                    var document = await _documentService.GetDocumentDetails(_document.Id);
                    // The order's remaining items against the document are sorted by the
                    // configured key and mapped into view models in one pass.
                    items = _mapper.Map<ObservableCollection<DocumentItemViewModel>>(order.GetLackItems(document).SortBy(_appSettings.SortDocItemsBy));
                    if (_appSettings.ProxyType == "BaselinkerProxy")
                    {
                        foreach (DocumentItemViewModel docItem in items)
                        {
                            // The foreach variable is a fresh variable each iteration, so every
                            // lambda captures its own item. A new MemoryStream over the image
                            // bytes is made each time the source is read.
                            docItem.imageStream = ImageSource.FromStream(() => new MemoryStream(docItem.Article.ImageByte));
                        }
                    }
                    _userDialogs.HideLoading();
                });
                // The list is replaced on the main thread.
                Items = items;
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                // A failed load says nothing about what is picked.
                return;
            }
            finally
            {
                _userDialogs.HideLoading();
            }

            // An empty list means every line is picked. The sound tells the user without their
            // having to look at the screen.
            if (!Items.Any())
            {
                DependencyService.Get<IAudio>().PlaySound();
                IsEmpty = true;
                if (_appSettings.RunSendAfterFullCompletion)
                {
                    // Send sees IsEmpty already true, so it marks the document completed and
                    // passes the all-completed check, but it still asks for confirmation.
                    Send.Execute("");
                }
                BarcodeInput.Focus();
            }
            else
            {
                IsEmpty = false;
                BarcodeInput.Focus();
            }
        }

        /// <summary>
        /// Gated by a setting. An Article returned from the list page reaches ReverseInit, which
        /// opens the details popup for it.
        /// </summary>
        public Command Article => new Command(async () =>
        {
            if (_appSettings.UserCanComplitedItemFromArticleList)
            {
                // The first argument is the data passed to the list page; the two flags are
                // non-modal and animated navigation.
                await CoreMethods.PushPageModel<ArticleListPageModel>(true, false, true);
            }
            else 
            {
                await CoreMethods.DisplayAlert("Informacja", "Użytkownik nie ma włączonych uprawnień do kompletacji poprzez wybór towarów z listy.", "ok");
            }
        });
        /// <summary>
        /// Called without awaiting from popup handlers and from the cancel popup, so it reports its
        /// own errors instead of throwing to them. pozycjaId is 0 unless the add comes from a
        /// tapped row.
        /// </summary>
        private async void AddArticle(Article article, decimal amount, ArticleDeliveryStock DeliveryCode = null, int pozycjaId = 0)
        {
            // This return happens before the try, so IsCanceling keeps its current value in this
            // case.
            if (_document.IsSent)
            {
                await CoreMethods.DisplayAlert("Informacja", "Nie można kompletować pozycji na wysłanym już dokumencie", "ok");
                return;
            }
            // Undo is a negative add. The code handed back by the cancel popup has its quantity
            // negated (for example 3 becomes -3). The finally block below clears IsCanceling after
            // a single add, so each undo has to be started again from the toolbar.
            amount = IsCanceling ? decimal.Negate(amount) : amount;
            try
            {
                // The null check comes after the negation. The finally block still clears
                // IsCanceling when no article is found.
                if (article == null)
                {
                    await CoreMethods.DisplayAlert("Informacja", "Podany kod kreskowy nie istnieje", "ok");
                    return;
                }
                await _articleService.AddArticleToOrder(_document.Id, article, amount, DeliveryCode, pozycjaId);
                // Reset before reloading so that the next scan starts from 1. On failure Amount is
                // kept.
                Amount = 1;
                // Reloading can finish the document and trigger the automatic send in LoadItems.
                await LoadItems();
                if (_appSettings.SoundAfterAddedArticle)
                {
                    DependencyService.Get<IAudio>().PlayAudioFile("good.wav");
                }
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "ok");
                BarcodeInput.Focus();
              
            }
            finally
            {
                IsCanceling = false;
            }
        }
        /// <summary>
        /// Refreshes warehouse stocks for the items shown. RotationDegrees is 180 while it runs and
        /// goes back to 0 in finally. Only items that have both a refreshed article and a stock row
        /// are compared, and a changed stock is written into the order.
        /// </summary>
        public Command SynchronizeStocks => new Command(async () =>
       {
           Exception error = null;
           try
           {
               RotationDegrees = 180;
               // One call fetches the stocks for the configured warehouse, and each item is then
               // matched to its row by symbol.
               var stocks = await _articleService.GetStocksForArticles(_appSettings.MagName);
               foreach (DocumentItemViewModel item in Items)
               {
                   Article articleRefreshed = await _articleService.GetArticleForRefreshing(item.Article.Symbol);
                   ArticleStock stock = stocks.FirstOrDefault(x => x.ArticleSymbol == item.Article.Symbol);
                   if (articleRefreshed != null && stock != null)
                   {
                       // Overwritten for every compared item, so it ends up holding the result for
                       // the last item compared. For example, if A changed and B did not, it ends
                       // false.
                       IsUpdated = stock.Stock != item.Article.Stock;
                       if (IsUpdated)
                       {
                           await _orderService.UpdateArticleStockInOrderAndCopy(_document.Id, item.Article.Symbol, stock.Stock, System.Threading.CancellationToken.None);
                       }
                   }
               }
           }
           catch (Exception ex)
           {
               error = ex;
           }
           finally
           {
               // The reload runs even when the refresh failed part-way; the failure is shown
               // instead of the toast.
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
       /// Opens a popup for a tapped row if the touch permission is set, whatever
       /// IsShowDetailsEnabled says. The delivery-code popup is used only for ZK and ZD documents
       /// when delivery codes are allowed. Every OK path passes pozycjaId on to AddArticle.
       /// </summary>
       private async Task ClickedPopup(Article article, decimal amount, int pozycjaId)
        {
            if (_appSettings.UserCanCompletedItemTouchIn)
            {
                if (_appSettings.CanAddedDeliveryCodeToOrder)
                {
                    if (_document.Type == DocumentType.ZK || _document.Type == DocumentType.ZD)
                    {
                        IEnumerable<ArticleDeliveryStock> deliveryCodesForArticle = new List<ArticleDeliveryStock>();
                        // The delivery stocks for the article are loaded in the background before
                        // the popup is built, because the popup receives them.
                        await Task.Run(async () =>
                        {
                            deliveryCodesForArticle = await _articleService.GetArticleDeliveryStocks(article.Symbol);
                        });
                        // This branch too starts the popup from the tapped item's quantity.
                        var detailPopup = new ArticleDetailsWithDeliveryCodePopup(article, amount, _appSettings.AddInInwArticleWithZeroQuantity, string.Empty, deliveryCodesForArticle, _document.Type, _appSettings.ProxyType, null, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase,_appSettings.AddExpirationDateToDeliveryCode, _appSettings.SetMAXDeliveryInNewDoc);
                        detailPopup.OnOkClicked += (se, val) =>
                        {
                            (var q, var DeliveryCode, var result) = val;

                            if (result)
                            {
                                AddArticle(article, q, DeliveryCode, pozycjaId);
                            }
                        };
                        detailPopup.OnCancelClicked += (se, val) =>
                        {
                            BarcodeInput.Focus();
                        };
                        await PopupNavigation.PushAsync(detailPopup);
                    }
                    else
                    {
                        // The tapped item's quantity is proposed as it is, fractions included.
                        var detailPopup = new ArticleDetails(article, amount, _appSettings.AddInInwArticleWithZeroQuantity, _document.Type, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase);
                        detailPopup.OnOkClicked += (se, val) =>
                        {
                            (var q, var result) = val;

                            if (result)
                            {
                                AddArticle(article, q, null, pozycjaId);
                            }
                        };
                        detailPopup.OnCancelClicked += (se, val) =>
                        {
                            BarcodeInput.Focus();
                        };
                        await PopupNavigation.PushAsync(detailPopup);
                    }
                }
                else
                {
                    // Same plain popup as the branch above, used when delivery codes are not
                    // allowed.
                    var detailPopup = new ArticleDetails(article, amount, _appSettings.AddInInwArticleWithZeroQuantity, _document.Type, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase);
                    detailPopup.OnOkClicked += (se, val) =>
                    {
                        (var q, var result) = val;

                        if (result)
                        {
                            AddArticle(article, q, null, pozycjaId);
                        }
                    };
                    detailPopup.OnCancelClicked += (se, val) =>
                    {
                        BarcodeInput.Focus();
                    };
                    await PopupNavigation.PushAsync(detailPopup);
                }
            }
            else
            {
                await CoreMethods.DisplayAlert("Informacja", "Użytkownik nie ma włączonych uprawnień do kompletacji poprzez kliknięcie w pozycję.", "ok");
            }
        }
        /// <summary>
        /// Shows a details popup only when details are enabled and the add is not an undo.
        /// Otherwise it adds Amount directly. The delivery argument only preselects a record in the
        /// delivery-code popup; the other branches do not pass it on.
        /// </summary>
        private async Task ShowDetailsPopup(Article article, decimal QuantityFromBarcode = 0, ArticleDeliveryStock delivery = null)
        {
            // Any quantity from the barcode replaces Amount. A value of 0 means no quantity was
            // given and leaves Amount unchanged.
            if (QuantityFromBarcode > 0)
            {
                Amount = QuantityFromBarcode;
            }

            // An undo started from the camera skips the popup and adds the negated Amount straight
            // away.
            if (IsShowDetailsEnabled && !IsCanceling)
            {
                if (_appSettings.CanAddedDeliveryCodeToOrder)
                {
                    if (_document.Type == DocumentType.ZK || _document.Type == DocumentType.ZD)
                    {
                        IEnumerable<ArticleDeliveryStock> deliveryCodesForArticle = new List<ArticleDeliveryStock>();
                        await Task.Run(async () =>
                        {
                            deliveryCodesForArticle = await _articleService.GetArticleDeliveryStocks(article.Symbol);
                        }); 
                        // Built with the current Amount, which may have just been replaced by a
                        // barcode quantity.
                        var detailPopup = new ArticleDetailsWithDeliveryCodePopup(article, Amount, _appSettings.AddInInwArticleWithZeroQuantity, string.Empty, deliveryCodesForArticle, _document.Type, _appSettings.ProxyType, delivery, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase, _appSettings.AddExpirationDateToDeliveryCode, _appSettings.SetMAXDeliveryInNewDoc);
                        detailPopup.OnOkClicked += (se, val) =>
                        {
                            (var q, var DeliveryCode, var result) = val;

                            if (result)
                            {
                                AddArticle(article, q, DeliveryCode);
                            }
                        };
                        detailPopup.OnCancelClicked += (se, val) =>
                        {
                            BarcodeInput.Focus();
                        };
                        await PopupNavigation.PushAsync(detailPopup);
                    }
                    else
                    {
                        var detailPopup = new ArticleDetails(article, Amount, _appSettings.AddInInwArticleWithZeroQuantity, _document.Type, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase);
                        detailPopup.OnOkClicked += (se, val) =>
                        {
                            (var q, var result) = val;

                            if (result)
                            {
                                AddArticle(article, q);
                            }
                        };
                        detailPopup.OnCancelClicked += (se, val) =>
                        {
                            BarcodeInput.Focus();
                        };
                        await PopupNavigation.PushAsync(detailPopup);
                    }
                }
                else
                {
                    var detailPopup = new ArticleDetails(article, Amount, _appSettings.AddInInwArticleWithZeroQuantity, _document.Type, _appSettings.UseUoMSale, _appSettings.UseUoMPurchase);
                    detailPopup.OnOkClicked += (se, val) =>
                    {
                        (var q, var result) = val;

                        if (result)
                        {
                            AddArticle(article, q);
                        }
                    };
                    detailPopup.OnCancelClicked += (se, val) =>
                    {
                        BarcodeInput.Focus();
                    };
                    await PopupNavigation.PushAsync(detailPopup);
                }
            }
            else
            {
                // Adds with the current Amount and no delivery record. When IsCanceling is set,
                // AddArticle turns this into a negative add.
                AddArticle(article, Amount);
            }
        }
        /// <summary>
        /// The action sheet offers a single option besides cancel. Choosing it opens the image page
        /// for the row; cancelling returns the cancel label, which matches nothing.
        /// </summary>
        public Command<DocumentItemViewModel> ShowContextMenu => new Command<DocumentItemViewModel>(async (docItem) => 
        {
            string action = await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Pokaż obrazek");
            if (action == "Pokaż obrazek")
            {
                await CoreMethods.PushPageModel<ArticleImagePageModel>(docItem);
            }
        });
    }
}
