/*
 * Drives a page for completing several documents at once. Init takes the document list, builds the
 * toolbar and loads into Items the lines still missing across all the documents. Scans arrive
 * through BarcodeCompleted, either typed in or returned by the scanner page through ReverseInit.
 * Each scan is matched to the first missing line with that article symbol. ShowDetailsPopup and
 * AddArticle then add the quantity to that line's document and reload the list. Amount and
 * IsCanceling hold settings for the next add only and are reset after it; when nothing is missing,
 * IsEmpty is set and Send may run.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Pages.UserControls.Entry;
using MobileAppMvvm.Services;
using MobileAppMvvm.Services.Interfaces;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using DocumentViewModel = MobileAppMvvm.ViewModel.DocumentViewModel;
using DocumentItemViewModel = MobileAppMvvm.ViewModel.DocumentItemViewModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MobileAppMvvm.PageModels
{
    public class CompletionManyDocumentsDetailPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Looked up by name on the current page at each read, so it needs the page to be bound and
        /// to hold an element with that name.
        /// </summary>
        public CustomEntry BarcodeInput => CurrentPage.FindByName<CustomEntry>("BarcodeInput");
        public string EmptyListText => $"Kompletacja zakończona.\r\nMożesz teraz wysłać dokument.";

        private bool _isEmpty;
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
        private bool _isCanceling;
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

        /// <summary>
        /// Read once in the constructor; when false, scans add Amount directly without showing the
        /// details popup.
        /// </summary>
        public bool IsShowDetailsEnabled { get; }

        private bool _isKeyboardVisible;
        public bool IsKeyboardVisible
        {
            get => _isKeyboardVisible;
            set
            {
                if (_isKeyboardVisible == value)
                    return;
                _isKeyboardVisible = value;
                // ToggleKeyboard also raises a change because the command getter builds a new
                // Command on every read, so bindings fetch it again.
                RaisePropertyChanged(nameof(ToggleKeyboard));
                RaisePropertyChanged(nameof(IsKeyboardVisible));
            }
        }
        private bool _isShowKeyboardEnabled;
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
        private int _rotationDegrees;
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
        private bool _isUpdated;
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
        private string _barcode;
        public string Barcode
        {
            get => _barcode;
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                    return;
                _barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }
        /// <summary>
        /// Quantity for the next scan. It starts at one, the Quantity popup or a weighted barcode
        /// changes it, and AddArticle resets it to one after a successful add.
        /// </summary>
        private decimal _amount = Decimal.One;
        public decimal Amount
        {
            get => _amount;
            set
            {
                if (Decimal.Equals(_amount, value))
                    return;
                _amount = value;
                RaisePropertyChanged(nameof(Amount));
            }
        }
        private ObservableCollection<DocumentItemViewModel> _items = new ObservableCollection<DocumentItemViewModel>();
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
        /// Set only by Init when it receives a List&lt;Document&gt;. The toolbar, loading, sending
        /// and contractor assignment all iterate it.
        /// </summary>
        private List<Document> _documents;
        private readonly IUserDialogs _userDialogs;
        private readonly IDataService _dataService;
        private readonly IOrderService _orderService;
        private readonly IArticleService _articleService;
        private readonly IDocumentService _documentService;
        private readonly AppSettings _appSettings;
        private readonly IMapper _mapper;

        public CompletionManyDocumentsDetailPageModel(IUserDialogs userDialogs,
                                                      IDataService dataService,
                                                      IOrderService orderService,
                                                      IMapper mapper,
                                                      IArticleService articleService,
                                                      IDocumentService documentService,
                                                      ISettingsService settingsService) 
        {
            // Settings are fetched and read once here, so later changes take effect only when a
            // new page model is made.
            _appSettings = settingsService.Get();
            _appSettings.Read();
            _orderService = orderService;
            _userDialogs = userDialogs;
            _dataService = dataService;
            _mapper = mapper;
            _articleService = articleService;
            _documentService = documentService;
            IsShowDetailsEnabled = _dataService.IsShowDetailsEnabled();
            IsShowKeyboardEnabled = _dataService.IsShowVirtualKeyboardEnabled();
            // The on-screen keyboard starts shown only when the setting enables it.
            IsKeyboardVisible = IsShowKeyboardEnabled;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);
            // Any other initData leaves the page with no documents, toolbar items or loaded lines.
            if (initData is List<Document> docs)
            {
                _documents = docs;
                CurrentPage.Title = "Kompletacja wielu wersji";
                // The toolbar must be built after _documents is set, since its choices depend on
                // the document types.
                ToolbarOptions();
                await LoadItems();
            }
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // Data returned by pages pushed from here: a string from the scanner, a contractor, or
            // an article picked from the article list.
            switch (returnedData)
            {
                case string _:
                    Barcode = returnedData as string;
                    // Runs the same path as a typed scan, on a freshly built command.
                    BarcodeCompleted.Execute(null);
                    break;
                case Contractor contractor:
                    // Every document gets the same contractor and is then stored again through the
                    // document service as a mapped view model.
                    foreach (var doc in _documents)
                    {
                        doc.ContractorId = contractor.Id;
                        doc.ContractorName = contractor.Name;
                        _documentService.AddDocument(_mapper.Map<DocumentViewModel>(doc));
                    }
                    break;
                case Article article:
                    try
                    {
                        // First throws InvalidOperationException when no line with a nonzero
                        // quantity has this symbol; the next catch turns that into the "no goods
                        // on the documents" notice.
                        ShowDetailsPopup(article, Items.First(x => x.Quantity != decimal.Zero && x.Article.Symbol == article.Symbol).DocumentId);
                    }
                    catch (InvalidOperationException)
                    {
                        CoreMethods.DisplayAlert("Informacja", "Brak towaru na dokumentach", "Ok");
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<IAudio>().PlaySound();
                        CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                        BarcodeInput.Focus();
                    }
                    break;
            };
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The barcode entry takes focus each time the page appears, so the next scan goes into
            // it.
            BarcodeInput.Focus();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Open popups are closed so they do not stay over the next page. PopAllAsync is
            // started without being awaited.
            if (PopupNavigation.PopupStack.Count > 0)
                PopupNavigation.PopAllAsync();

            base.ViewIsDisappearing(sender, e);
        }

        public Command BarcodeCompleted => new Command(async () =>
        {
            if (string.IsNullOrEmpty(Barcode))
                return;

            try
            {
                //if returned barcode is weighted article type
                if (Barcode.StartsWith("P")) 
                {
                    var barcode = Barcode.Remove(0, 1);
                    // For a text like "P2.5_ABC", the leading P is removed, "ABC" after the
                    // underscore is looked up, and "2.5" before it is the quantity.
                    var article = await _articleService.GetArticleByBarcode(barcode.Split('_')[1]);
                    decimal newAmount = decimal.One;
                    // TryParse sets newAmount to zero when the text does not parse, so the initial
                    // One is not kept; zero then falls through ShowDetailsPopup's "> 0" test and
                    // the current Amount is used instead. Parsing follows the device culture's
                    // decimal separator, then the invariant one, so "2.5" reads as 2.5 anywhere.
                    if (!decimal.TryParse(barcode.Split('_')[0], out newAmount))
                        decimal.TryParse(barcode.Split('_')[0], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out newAmount);
                    // The article goes to the document of the first missing line with its symbol,
                    // in the current sort order of Items, so a line missing on several documents
                    // is filled document by document.
                    ShowDetailsPopup(article, Items.First(x => x.Quantity != decimal.Zero && x.Article.Symbol == article.Symbol).DocumentId, newAmount);
                }                    
                else
                {
                    var article = await _articleService.GetArticleByBarcode(Barcode);
                    ShowDetailsPopup(article, Items.First(x => x.Quantity != decimal.Zero && x.Article.Symbol == article.Symbol).DocumentId);
                }
            }
            catch (InvalidOperationException)
            {
                // Reached when no missing line matches the scanned article, including when Items
                // is empty.
                await CoreMethods.DisplayAlert("Informacja", "Brak towaru na dokumentach", "Ok");
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                BarcodeInput.Focus();
            }
        });

        public Command<DocumentItemViewModel> CompleteItem => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            try
            {
                // Touching a line proposes that line's missing quantity for its own document,
                // unlike scanning, which proposes Amount.
                ClickedPopup(docItem.Article, docItem.Quantity, docItem.DocumentId);
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        });

        public void ToolbarOptions()
        {
            // Every item runs Send; the parameter, cast to string, is passed to SendOrder as the
            // type to realize the document as, and the plain send passes an empty string.
            var item = new ToolbarItem { Text = "Wyślij", Order = ToolbarItemOrder.Secondary, Command = Send, CommandParameter = "" };
            var itemWz = new ToolbarItem { Text = "Zrealizuj jako WZ", Order = ToolbarItemOrder.Secondary, Command = Send, CommandParameter = "WZ" };
            var itemFs = new ToolbarItem { Text = "Zrealizuj jako FS", Order = ToolbarItemOrder.Secondary, Command = Send, CommandParameter = "FS" };
            var itemPa = new ToolbarItem { Text = "Zrealizuj jako PA", Order = ToolbarItemOrder.Secondary, Command = Send, CommandParameter = "PA" };
            var itemPz = new ToolbarItem { Text = "Zrealizuj jako PZ", Order = ToolbarItemOrder.Secondary, Command = Send, CommandParameter = "PZ" };
            var itemFz = new ToolbarItem { Text = "Zrealizuj jako FZ", Order = ToolbarItemOrder.Secondary, Command = Send, CommandParameter = "FZ" };
            CurrentPage.ToolbarItems.Add(item);
            // Documents of type ZK add WZ, FS and PA; type ZD adds FZ and PZ. A mixed list shows
            // all five.
            if (_documents.Any(d => d.Type == DocumentType.ZK))
            {
                CurrentPage.ToolbarItems.Add(itemWz);
                CurrentPage.ToolbarItems.Add(itemFs);
                CurrentPage.ToolbarItems.Add(itemPa);
            }
            if (_documents.Any(d => d.Type == DocumentType.ZD))
            {
                CurrentPage.ToolbarItems.Add(itemFz);
                CurrentPage.ToolbarItems.Add(itemPz);
            }

        }

        public Command Send => new Command(async (realizeAs) =>
        {
            // With this setting on, the first document not yet completed stops the send and its Id
            // is reported; nothing is sent.
            if (_appSettings.SendOnlyAllCompletedDoc)
            {
                foreach (var doc in _documents)
                {
                    if (!doc.IsCompleted)
                    {
                        await CoreMethods.DisplayAlert("Uwaga", $"Nie można wysłac dokumentów. Dokument {doc.Id} jest nieskompletowany w całości.", "ok");
                        return;
                    }
                }
            }
            if (!await CoreMethods.DisplayAlert("Wysyłanie", "Czy chcesz wysłać?", "Tak", "Nie"))
                return;
            _userDialogs.ShowLoading("Wysyłanie");
            int counter = 0;
            try
            {
                // Documents are sent one after another. An exception ends the loop, so counter
                // holds only those sent before it.
                foreach (var docId in _documents.Select(x => x.Id))
                {
                    await Task.Run(async () =>
                    {
                        await _orderService.SendOrder(docId, (string)realizeAs);
                    });
                    counter++;
                }
            }
            catch (System.TimeoutException)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
            }
            catch (System.ServiceModel.EndpointNotFoundException)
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
                // The count is shown after any outcome of the loop, including after an error
                // message. It is not shown when the user declines or the completion check stops
                // the send.
                await CoreMethods.DisplayAlert("Informacja", $"Wysłanych dokumentów: {counter}", "ok");
            }
        });

        public Command Quantity => new Command(async () =>
        {
            // Opens with the current Amount; a confirmed value becomes the quantity for the next
            // scan.
            var page = new QuantityPopup(Amount, _appSettings.AddInInwArticleWithZeroQuantity);
            page.OnOkClicked += (se, val) =>
            {
                (decimal quantity, bool isOk) = val;
                if (isOk)
                    Amount = quantity;
            };
            page.OnCancelClicked += (se, val) =>
            {
                BarcodeInput.Focus();
            };
            await PopupNavigation.PushAsync(page);
        });

        public Command OpenScanner => new Command((async () =>
        {
            // Only with camera permission granted is the scanner page pushed; its barcode comes
            // back through the ReverseInit string case.
            var status = await Helpers.PermissionHelper.CheckPermission(Permission.Camera);
            if (status != PermissionStatus.Granted)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Aplikacja nie ma dostępu do aparatu", "ok");
            }
            if (status == PermissionStatus.Granted)
                await CoreMethods.PushPageModel<ScannerPageModel>();
        }));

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

        private async Task LoadItems()
        {
            try
            {
                _userDialogs.ShowLoading("Ładowanie");
                ObservableCollection<DocumentItemViewModel> items = null;
                await Task.Run(async () =>
                {                    
                    // For each document, the ordered lines are compared with what has already been
                    // completed, and GetLackItems keeps what is still missing. The lists of all
                    // documents are joined before sorting.
                    var ItemsHelper = new List<DocumentItem>();
                    foreach (var doc in _documents)
                    {
                        var order = await _orderService.GetOrderDetails(doc.Id);
                        var orderCompleted = await _documentService.GetDocumentDetails(doc.Id);
                        ItemsHelper.AddRange(order.GetLackItems(orderCompleted));
                    }
                    // Sorting uses the configured key across all documents together, so lines of
                    // different documents can be interleaved.
                    items = _mapper.Map<ObservableCollection<DocumentItemViewModel>>(ItemsHelper.SortBy(_appSettings.SortDocItemsBy));
                    _userDialogs.HideLoading();
                });
                // Items is assigned on the main thread, after the work in Task.Run.
                Items = items;
            }
            catch (Exception ex)
            {
                _userDialogs.HideLoading();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                // A failed load says nothing about what is picked, so completion is not reported.
                return;
            }
            finally
            {
                _userDialogs.HideLoading();
            }
            // This runs only after a successful load.
            if (!Items.Any())
            {
                DependencyService.Get<IAudio>().PlaySound();
                IsEmpty = true;
                if (_appSettings.RunSendAfterFullCompletion)
                    Send.Execute("");
                BarcodeInput.Focus();
            }
            else
            {
                IsEmpty = false;
                BarcodeInput.Focus();
            }
        }

        public Command Article => new Command(async () =>
        {
            // Picking from the article list is allowed only by this setting; the chosen article
            // returns through ReverseInit.
            if (_appSettings.UserCanComplitedItemFromArticleList)
                await CoreMethods.PushPageModel<ArticleListPageModel>(data: true, modal: false, animate: true);
            else
                await CoreMethods.DisplayAlert("Informacja", "Użytkownik nie ma włączonych uprawnień do kompletacji poprzez wybór towarów z listy.", "ok");
        });

        private async void AddArticle(Article article, decimal amount, string docId)
        {
            // Canceling mode negates the quantity, so an amount of 3 is sent as -3 and removes
            // three units from the document.
            amount = IsCanceling ? decimal.Negate(amount) : amount;
            try
            {
                // A null article means the barcode lookup found nothing, and no quantity is added.
                if (article == null)
                {
                    await CoreMethods.DisplayAlert("Informacja", "Podany kod kreskowy nie istnieje", "ok");
                    return;
                }
                await _articleService.AddArticleToOrder(docId, article, amount);
                Amount = Decimal.One;
                // The missing lines are reloaded from the services after each add, so Items
                // reflects the new state and completion is detected there.
                await LoadItems();
                if (_appSettings.SoundAfterAddedArticle)
                    DependencyService.Get<IAudio>().PlayAudioFile("good.wav");
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "ok");
                BarcodeInput.Focus();
            }
            finally
            {
                // Canceling applies to one add only and is turned off even when the add fails.
                IsCanceling = false;
            }
        }

        public Command SynchronizeStocks => new Command((async () =>
        {
            Exception error = null;
            try
            {
                // RotationDegrees is set to 180 while the refresh runs and back to 0 at the end.
                RotationDegrees = 180;
                // Stocks for the configured warehouse are fetched once and then matched to each
                // line by article symbol.
                var stocks = await _articleService.GetStocksForArticles(_appSettings.MagName);
                foreach (var item in Items)
                {
                    var currentArticle = await _articleService.GetArticleForRefreshing(item.Article.Symbol);
                    var currentDocArticle = stocks.FirstOrDefault(x => x.ArticleSymbol == item.Article.Symbol);
                    // A line is compared only when both the refreshed article and a stock entry
                    // for its symbol exist; others are skipped.
                    if (currentArticle != null && currentDocArticle != null)
                    {
                        // IsUpdated is overwritten for each compared line, so afterwards it
                        // reflects only the last one. The stock is written to the order only when
                        // it differs from the line's stored stock.
                        IsUpdated = currentDocArticle.Stock != item.Article.Stock;
                        if (IsUpdated)
                            await _orderService.UpdateArticleStockInOrderAndCopy(item.DocumentId, item.Article.Symbol, currentDocArticle.Stock, System.Threading.CancellationToken.None);
                    }        
                }     
            }
            catch (Exception ex) { error = ex; }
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
                // The list is reloaded whether the refresh succeeded or not.
                await LoadItems();
            }
        }));

        private async void ClickedPopup(Article article, decimal amount, string docId)
        {
            // Completing by touching a line is allowed only by this setting; otherwise a notice is
            // shown.
            if (_appSettings.UserCanCompletedItemTouchIn)
            {
                // The popup proposes the missing quantity as it is, fractions included. The
                // document type is taken from the first document only, and FirstOrDefault gives
                // null on an empty list, so the .Type access throws.
                var page = new ArticleDetails(article, amount, Convert.ToBoolean(_appSettings.AddInInwArticleWithZeroQuantity), _documents.FirstOrDefault().Type);
                page.OnOkClicked += (se, val) =>
                {
                    (decimal quantity, bool isOk) = val;
                    if (isOk)
                        AddArticle(article, quantity, docId);
                };
                page.OnCancelClicked += (se, val) =>
                {
                    BarcodeInput.Focus();
                };
                await PopupNavigation.PushAsync(page);
            }
            else
                await CoreMethods.DisplayAlert("Informacja", "Użytkownik nie ma włączonych uprawnień do kompletacji poprzez kliknięcie w pozycję.", "ok");
        }

        private async void ShowDetailsPopup(Article article, string docId, decimal QuantityFromBarcode = 0)
        {
            // Any barcode quantity replaces Amount, so a weighed quantity such as 0.75 is added;
            // 0 means the barcode gave none and keeps the current Amount.
            if (QuantityFromBarcode > 0)
                Amount = QuantityFromBarcode;

            // In canceling mode the popup is skipped and the negated Amount is applied at once
            // through AddArticle.
            if (IsShowDetailsEnabled && !IsCanceling)
            {
                // The popup proposes Amount, as set by the Quantity popup or a weighted barcode,
                // and uses the first document's type like ClickedPopup.
                var page = new ArticleDetails(article, Amount, Convert.ToBoolean(_appSettings.AddInInwArticleWithZeroQuantity), _documents.FirstOrDefault().Type);
                page.OnOkClicked += (se, val) =>
                {
                    (decimal quantity, bool isOk) = val;
                    if (isOk)
                        AddArticle(article, quantity, docId);
                };
                page.OnCancelClicked += (se, val) =>
                {
                    BarcodeInput.Focus();
                };

                await PopupNavigation.PushAsync(page);
            }
            else
                AddArticle(article, Amount, docId);
        }

        public Command<DocumentItemViewModel> ShowContextMenu => new Command<DocumentItemViewModel>(async (docItem) =>
        {
            // The action sheet is titled with the article symbol. Only the "Pokaż obrazek" choice
            // opens the image page for that line; cancel does nothing.
            if (await CoreMethods.DisplayActionSheet(docItem.Article.Symbol, "Anuluj", null, "Pokaż obrazek") == "Pokaż obrazek")
                await CoreMethods.PushPageModel<ArticleImagePageModel>(docItem);
        });
    }
}
