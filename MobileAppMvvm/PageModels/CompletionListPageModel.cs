/*
 * Shows the orders of one document type as a searchable, sortable and date-filterable list, and
 * acts on them one at a time or in batches. LoadDocuments fills Items, the visible list, and
 * ItemsHelper, the full list, from the order service, then applies the saved filter and sort.
 * Typing into Input feeds a throttled reactive search whose results replace Items only. Tapping a
 * document can take a user lock, stores it locally when it is missing, and opens its detail page.
 * Select mode keeps chosen ids in SelectedIds so they survive list refreshes, and SelectMode swaps
 * the toolbar between single and batch actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.ComponentModel;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Services.Interfaces;
using Acr.UserDialogs;
using AutoMapper;
using CommonM.Models;
using System.Collections.ObjectModel;
using FreshMvvm;
using MobileAppMvvm.Models;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using MobileAppMvvm.ViewModel;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Helpers;
using Rg.Plugins.Popup.Services;

namespace MobileAppMvvm.PageModels
{
    public class CompletionListPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Set only by Init when it receives a DocumentType; both the search stream and
        /// LoadDocuments query orders of this type.
        /// </summary>
        private DocumentType _documentType;
        private readonly IOrderService _orderService;
        private readonly IDocumentService _documentService;
        private readonly IClientService _clientService;
        private readonly IUserDialogs _userDialogs;
        private readonly IMapper _mapper;
        /// <summary>
        /// Loaded once in the constructor; holds the sort order, filter dates and flags, the lock
        /// and removal switches, and the user name. SortBy and the filter popup write it back with
        /// Save.
        /// </summary>
        private readonly AppSettings _appSettings;

        /// <summary>
        /// Subscribed in ViewIsAppearing and built once in the constructor, so every appearance
        /// reuses the same pipeline.
        /// </summary>
        private IObservable<IEnumerable<Document>> _stream;
        public IObservable<IEnumerable<Document>> Stream {
            get => _stream;
            set {
                if (Equals(_stream, value))
                    return;

                _stream = value;
                RaisePropertyChanged();
            }
        }

        private IDisposable _subscriber;
        public IDisposable Subscriber {
            get => _subscriber;
            set {
                if (Equals(_subscriber, value))
                    return;

                _subscriber = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The search stream listens to this object's own PropertyChanged and passes only this name
        /// through, so a change here is what starts a search; assigning an ordinally equal string
        /// raises nothing and starts none.
        /// </summary>
        private string _input;
        public string Input {
            get => _input;
            set {
                if (string.Equals(_input, value, StringComparison.Ordinal))
                    return;

                _input = value;
                RaisePropertyChanged();
            }
        }

        public string EmptyListText => "Brak dostępnych dokumentów";

        private bool _isLoading;
        public bool IsLoading {
            get => _isLoading;
            set {
                if (_isLoading == value)
                    return;

                _isLoading = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Looked up by name on the current page at every read; LoadDocuments uses it to clear and
        /// refocus the search box.
        /// </summary>
        public Entry SearchInput => CurrentPage.FindByName<Entry>("SearchInput");

        /// <summary>
        /// True when Items has no elements; SelectMany and SelectAll do nothing while it holds.
        /// </summary>
        private bool _isEmpty;
        public bool IsEmpty {
            get => _isEmpty;
            set {
                if (_isEmpty == value)
                    return;

                _isEmpty = value;
                // The command properties build a new Command on every read, so raising their names
                // makes bound controls fetch fresh instances.
                RaisePropertyChanged(nameof(SelectMany));
                RaisePropertyChanged(nameof(SelectAll));
                RaisePropertyChanged(nameof(CancelSelection));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// While true, ItemTapped toggles selection instead of opening the document.
        /// </summary>
        private bool _isSelectMode;
        public bool IsSelectMode {
            get => _isSelectMode;
            set {
                if (_isSelectMode == value)
                    return;

                _isSelectMode = value;
                RaisePropertyChanged(nameof(SelectMany));
                RaisePropertyChanged(nameof(SelectAll));
                RaisePropertyChanged(nameof(CancelSelection));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The visible list. It is replaced as a whole by search results, loading, sorting and
        /// filtering, never edited in place except for removals.
        /// </summary>
        private ObservableCollection<DocumentViewModel> items = new ObservableCollection<DocumentViewModel>();
        public ObservableCollection<DocumentViewModel> Items {
            get => items;
            set {
                if (Equals(items, value))
                    return;

                items = value;
                RaisePropertyChanged(nameof(SelectMany));
                RaisePropertyChanged(nameof(SelectAll));
                RaisePropertyChanged(nameof(CancelSelection));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The full result of the last LoadDocuments. The date filter always starts from it, and
        /// clearing the filter shows it again; search results do not change it.
        /// </summary>
        private ObservableCollection<DocumentViewModel> itemsHelper = new ObservableCollection<DocumentViewModel>();
        public ObservableCollection<DocumentViewModel> ItemsHelper {
            get => itemsHelper;
            set {
                if (Equals(itemsHelper, value))
                    return;

                itemsHelper = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Holds ids rather than view models, so a selection survives Items being rebuilt with new
        /// instances by search, sort or filter.
        /// </summary>
        private List<string> selectedIds = new List<string>();
        public List<string> SelectedIds {
            get => selectedIds;
            set {
                if (Equals(selectedIds, value))
                    return;

                selectedIds = value;
                RaisePropertyChanged(nameof(SelectAll));
                RaisePropertyChanged(nameof(SelectMany));
                RaisePropertyChanged(nameof(CancelSelection));
                RaisePropertyChanged();
            }
        }

        public CompletionListPageModel(
            IOrderService orderService, IUserDialogs userDialogs, IMapper mapper,
            IDocumentService documentService, ISettingsService settingsService,
            IClientService clientService)
        {
            _orderService = orderService;
            _userDialogs = userDialogs;
            _mapper = mapper;
            _documentService = documentService;
            _clientService = clientService;
            _appSettings = settingsService.Get();
            // Loads the stored values before the stream or any command reads them.
            _appSettings.Read();

            #region Stream

            // Only changes of Input pass the filter. Throttle waits until 500 ms pass without a
            // new change, so typing three characters quickly gives one query for the full text.
            // Each query is wrapped in FromAsync, and Switch drops the earlier query as soon as a
            // newer one starts, so a slow older answer never overwrites newer results.
            Stream = Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == nameof(Input))
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(_ => Observable.FromAsync(async (cts) => {
                    IsLoading = true;
                    var result = await orderService.GetOrders(_documentType, Input);
                    IsLoading = false;
                    // A query whose token was cancelled yields an empty list instead of its
                    // result.
                    return !cts.IsCancellationRequested ? result : new List<Document>();
                }))
                .Switch();

            #endregion
        }

        /// <summary>
        /// Any init data other than a DocumentType leaves the type at its default and the title
        /// unchanged; the title comes from the type's description.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData is DocumentType data) {
                _documentType = data;
                CurrentPage.Title = _documentType.GetDescription();
            }
        }

        /// <summary>
        /// Runs when a page pushed from here returns a document. A document with an InvoiceId stays
        /// in both lists and the base method is skipped; one without is removed from Items and
        /// ItemsHelper.
        /// </summary>
        public override void ReverseInit(object returnedData)
        {
            var document = (returnedData as DocumentViewModel);
            if (!string.IsNullOrEmpty(document.InvoiceId))
                return;

            base.ReverseInit(returnedData);
            Items.Remove((returnedData as DocumentViewModel));
            ItemsHelper.Remove((returnedData as DocumentViewModel));
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // A new subscription is made on every appearance and disposed in ViewIsDisappearing,
            // so only one is live while the page is shown.
            // Results arrive on a pool thread and are shown on the main thread; a failed search
            // ends the loading and shows its error.
            Subscriber = Stream
                .Subscribe(items => Device.BeginInvokeOnMainThread(() => {
                    // Mapping gives new view model instances, so the selection flags are lost and
                    // must be restored below; ItemsHelper keeps the last full load.
                    Items = _mapper.Map<ObservableCollection<DocumentViewModel>>(items);

                    foreach (var item in Items) {
                        // Marks an item selected again when its id is still in SelectedIds.
                        item.IsSelected = SelectedIds.Contains(item.Id);
                    }
                    IsEmpty = !Items.Any();
                }), ex => Device.BeginInvokeOnMainThread(async () => {
                    IsLoading = false;
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                }));

            // With empty Input the full list is reloaded; with text present LoadDocuments only
            // clears and focuses the search box.
            await LoadDocuments(Input);
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            // Ends the search subscription started in ViewIsAppearing.
            Subscriber.Dispose();
            // Turning the filter flag off means the next LoadDocuments shows all documents unless
            // the filter popup sets it again.
            _appSettings.FilterOn = false;
        }

        /// <summary>
        /// Looks up a visible item whose Id equals the entered text exactly; two matches make
        /// SingleOrDefault throw, and that error is shown by the outer catch. A failure to store
        /// the document locally is reported, but the detail page still opens.
        /// </summary>
        public Command InputCompleted => new Command(async () => {
            if (string.IsNullOrEmpty(Input))
                return;

            try {
                var doc = Items.SingleOrDefault(x => x.Id == Input);
                if (!_documentService.IsDocumentExist(doc.Id)) {
                    try {
                        _documentService.AddDocument(doc);
                    }
                    catch (Exception ex) {
                        DependencyService.Get<IAudio>().PlaySound();
                        await CoreMethods.DisplayAlert("Błąd", ex.Message, "ok");
                    }
                }
                await CoreMethods.PushPageModel<CompletionDetailPageModel>(doc);

            }
            catch (Exception e) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "Ok");
            }
        });

        /// <summary>
        /// In select mode a tap only flips the item's flag and adds or removes its id. Otherwise,
        /// when locking is on, AddUserLockedDocument with false returns the user who holds the
        /// document; if that is someone else the user is asked, declining stops here, and accepting
        /// repeats the call with true to take the lock. The document is then stored locally if
        /// missing and its detail page is opened.
        /// </summary>
        public Command<DocumentViewModel> ItemTapped => new Command<DocumentViewModel>(async (doc) => {
            if (IsSelectMode) {
                doc.IsSelected = !doc.IsSelected;
                if (doc.IsSelected)
                    SelectedIds.Add(doc.Id);
                else
                    SelectedIds.Remove(doc.Id);

                return;
            }

            if (_appSettings.UserDocumetLock) {
                var userLockedDocModel = new UserLockedDocument {
                    Id = doc.Id,
                    UserId = _appSettings.Username
                };

                var userName = await _orderService.AddUserLockedDocument(userLockedDocModel, false);

                if (_appSettings.Username != userName) {
                    var result = await CoreMethods.DisplayAlert(
                        "Rozpoczęto kompletacje przez użytkownika: " + userName,
                        "Czy chcesz przejąć kompletację dokumentu o numerze(" + doc.Id + ")?",
                        "Tak", "Nie");
                    if (!result) return;
                    userName = await _orderService.AddUserLockedDocument(userLockedDocModel, true);
                }
            }

            if (!_documentService.IsDocumentExist(doc.Id)) {
                try {
                    _documentService.AddDocument(doc);
                }
                catch (Exception ex) {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "ok");
                }
            }

            await CoreMethods.PushPageModel<CompletionDetailPageModel>(doc);
        });

        public Command<DocumentViewModel> ShowContextMenu => new Command<DocumentViewModel>(async (doc) => {
            // Documents already sent are offered only deletion; sending is offered only for unsent
            // ones.
            var selected = doc.IsSent
                ? await CoreMethods.DisplayActionSheet(doc.Id, "Anuluj", null, "Usuń")
                : await CoreMethods.DisplayActionSheet(doc.Id, "Anuluj", null, "Usuń", "Wyślij");

            // The choice is matched against the button texts; cancel or a dismissed sheet falls
            // through to default and does nothing.
            switch (selected) {
                case "Usuń":
                    if (DeleteDocument.CanExecute(doc))
                        DeleteDocument.Execute(doc);
                    break;
                case "Wyślij":
                    if (SendDocument.CanExecute(doc))
                        SendDocument.Execute(doc);
                    break;
                default:
                    break;
            }
        });

        #region Many documents

        /// <summary>
        /// Enters select mode without marking anything.
        /// </summary>
        public Command SelectMany => new Command(() => {
            if (IsEmpty)
                return;

            SelectMode(true);
        });

        /// <summary>
        /// Marks only the items in Items, so with a date filter on, documents hidden by it are not
        /// selected.
        /// </summary>
        public Command SelectAll => new Command(() => {
            if (IsEmpty)
                return;

            SelectMode(true);
            Items.ForEach(
              x => {
                  SelectedIds.Add(x.Id);
                  x.IsSelected = true;
              });
        });

        /// <summary>
        /// Leaves select mode and clears both the flags on the visible items and the stored ids.
        /// </summary>
        public Command CancelSelection => new Command(() => {
            SelectMode(false);
            Items.ForEach(x => x.IsSelected = false);
            SelectedIds.Clear();
        });

        /// <summary>
        /// After confirmation the order is sent on a worker thread and, on success, removed from
        /// both lists. TimeoutException and EndpointNotFoundException get their own messages, and
        /// the loading dialog is hidden in finally on every outcome.
        /// </summary>
        public Command<DocumentViewModel> SendDocument => new Command<DocumentViewModel>(async (doc) => {
            if (doc.IsSent)
                throw new Exception("SEND");

            if (!await CoreMethods.DisplayAlert(doc.Id, "Czy na pewno chcesz wysłać dokument?", "Tak", "Nie"))
                return;

            _userDialogs.ShowLoading("Wysyłanie");

            try {
                await Task.Run(async () => await _orderService.SendOrder(doc.Id, ""));
                Items.Remove(doc);
                ItemsHelper.Remove(doc);

            }
            catch (TimeoutException) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
            }
            catch (EndpointNotFoundException) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                // An exception whose message is exactly "SEND" gets the already-sent text instead
                // of its raw message.
                if (ex.Message.Equals("SEND")) {
                    await CoreMethods.DisplayAlert("Informacja", "Dokument został już wysłany. Nie można go wysłać ponownie.", "Ok");
                    return;
                }
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally {
                _userDialogs.HideLoading();
            }
        });

        /// <summary>
        /// Processes the selected ids one by one: the server is asked whether each order is already
        /// sent, and only unsent ones are sent. They leave the lists only when
        /// RemoveCompletedDocumentAfterSent is set. The first failure stops the loop.
        /// </summary>
        public Command SendManyDocument => new Command(async () => {
            if (!await CoreMethods.DisplayAlert("Wysyłanie", $"Czy chcesz wysłać wszystkie zaznaczone elementy? ({SelectedIds.Count})", "Tak", "Nie"))
                return;

            _userDialogs.ShowLoading("Wysyłanie");

            int counter = 0;

            try {
                foreach (var docId in SelectedIds) {
                    bool isOrderSent = false;
                    await Task.Run(async () => isOrderSent = await _orderService.IsOrderSent(docId));
                    if (!isOrderSent) {
                        await Task.Run(async () => await _orderService.SendOrder(docId, ""));
                        if (_appSettings.RemoveCompletedDocumentAfterSent) {
                            Items.Remove(Items.FirstOrDefault(item => item.Id.Equals(docId)));
                            ItemsHelper.Remove(ItemsHelper.FirstOrDefault(item => item.Id.Equals(docId)));
                        }
                    }
                    // Counts every id processed, sent or already sent: with three ids, one already
                    // sent and no errors, the summary shows 3; a failure on the second id shows 1.
                    counter++;
                }

                // Leaving here still runs finally, so the summary, the exit from select mode and
                // the cleared selection happen after success and after failure.
                return;
            }
            catch (TimeoutException) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
            }
            catch (EndpointNotFoundException) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally {
                _userDialogs.HideLoading();
                await CoreMethods.DisplayAlert("Informacja", $"Wysłanych dokumentów: {counter}", "ok");
                SelectMode(false);
                SelectedIds.Clear();
            }
        });

        /// <summary>
        /// Also leaves select mode and clears the selection, since a single delete can be reached
        /// from the context menu while items are selected.
        /// </summary>
        public Command<DocumentViewModel> DeleteDocument => new Command<DocumentViewModel>(async (doc) => {
            if (!await CoreMethods.DisplayAlert(doc.Id, "Czy na pewno chcesz usunąć dokument?", "Tak", "Nie"))
                return;

            try {
                await _orderService.RemoveOrder(doc.Id);
                Items.Remove(doc);
                ItemsHelper.Remove(doc);
                SelectMode(false);
                SelectedIds.Clear();
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
        });

        /// <summary>
        /// Deletes the selected orders one at a time on a worker thread. A failure stops the loop;
        /// orders removed before it stay removed, and select mode ends in every case.
        /// </summary>
        public Command DeleteManyDocument => new Command(async () => {
            if (!await CoreMethods.DisplayAlert("Usuwanie", $"Czy chcesz usunąć wszystkie zaznaczone elementy? ({SelectedIds.Count})", "Tak", "Nie"))
                return;

            try {
                foreach (var docId in SelectedIds) {
                    await Task.Run(async () => await _orderService.RemoveOrder(docId));
                    // The selection holds ids, so the matching view model is looked up in each
                    // list.
                    Items.Remove(Items.FirstOrDefault(item => item.Id.Equals(docId)));
                    ItemsHelper.Remove(ItemsHelper.FirstOrDefault(item => item.Id.Equals(docId)));
                }
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally {
                SelectMode(false);
                SelectedIds.Clear();
            }
        });

        /// <summary>
        /// Fetches the details of each selected order from the server in selection order, stores
        /// any that are missing locally, and opens one page with all of them. On an error nothing
        /// is opened; the selection is cleared either way.
        /// </summary>
        public Command OpenManyDocument => new Command(async () => {
            bool res = await CoreMethods.DisplayAlert("Otwieranie", $"Czy chcesz otworzyć wszystkie zaznaczone elementy? ({SelectedIds.Count})", "Tak", "Nie");

            List<Document> selectedDocuments = new List<Document>();
            if (!res)
                return;
            try {
                foreach (var docId in SelectedIds) {
                    await Task.Run(async () => selectedDocuments.Add(await _orderService.GetOrderDetails(docId)));
                    if (await _documentService.GetDocumentDetails(docId) == null) {
                        // The fetched Document is mapped to a view model because AddDocument is
                        // given view models elsewhere too.
                        _documentService.AddDocument(_mapper.Map<DocumentViewModel>(selectedDocuments.First(x => x.Id == docId)));
                    }
                }

                await CoreMethods.PushPageModel<CompletionManyDocumentsDetailPageModel>(selectedDocuments);
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally {
                SelectMode(false);
                SelectedIds.Clear();
            }
        });
        #endregion

        #region Load
        /// <summary>
        /// Non-empty search text only clears and focuses the search box and returns before the try,
        /// so its finally is not reached. Otherwise all orders of the type are fetched with an
        /// empty search string, ItemsHelper becomes a copy of them, the saved date range is applied
        /// when FilterOn is set, and the saved sort order is applied again.
        /// </summary>
        private async Task LoadDocuments(string search)
        {
            if (!string.IsNullOrEmpty(search)) {
                SearchInput.Text = "";
                SearchInput.Focus();

                return;
            }

            try {
                _userDialogs.ShowLoading("Ładowanie");
                await Task.Run(async () => {
                    var result = await _orderService.GetOrders(_documentType, "");
                    Items = _mapper.Map<ObservableCollection<DocumentViewModel>>(result);
                    ItemsHelper = new ObservableCollection<DocumentViewModel>(Items);
                    if (_appSettings.FilterOn) {
                        // Both bounds are inclusive: a document dated exactly at the start or end
                        // date stays in the list.
                        Items = new ObservableCollection<DocumentViewModel>(ItemsHelper.Where(x => x.Date >= _appSettings.DocumentsFilterStartDate && x.Date <= _appSettings.DocumentsFilterEndDate));
                    }

                    // Passing the stored value also saves it again; an unknown or empty value
                    // leaves the order as loaded.
                    SortBy(_appSettings.SortBy);
                });
            }
            catch (Exception ex) {
                // The dialog is hidden before the alert so the alert is not behind it; finally
                // hides it again harmlessly.
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally {
                _userDialogs.HideLoading();
                // Runs after success or failure, so IsEmpty reflects whatever Items holds at the
                // end.
                IsEmpty = !Items.Any();
                SearchInput.Focus();
            }
        }
        #endregion

        #region Filter & Sort
        public Command SortOrders => new Command(async () => {
            // These four texts must match the cases in SortBy exactly; "Anuluj" or a dismissed
            // sheet matches none and leaves the order unchanged.
            SortBy(await CoreMethods.DisplayActionSheet("Sortowanie", "Anuluj", null, "Rosnąco po nazwie", "Malejąco po nazwie", "Rosnąco po dacie", "Malejąco po dacie"));
        });

        /// <summary>
        /// An unknown value, such as "Anuluj" or a dismissed sheet, leaves the order unchanged
        /// and the saved sort order as it was.
        /// </summary>
        private void SortBy(string sortBy)
        {
            // Sorts the current Items, so a filtered list stays filtered, and ItemsHelper keeps
            // its load order. Names are ordered by Id with the default string comparison, dates by
            // Date.
            switch (sortBy) {
                case "Rosnąco po nazwie":
                    Items = new ObservableCollection<DocumentViewModel>(Items.OrderBy(i => i.Id));
                    break;
                case "Malejąco po nazwie":
                    Items = new ObservableCollection<DocumentViewModel>(Items.OrderByDescending(i => i.Id));
                    break;
                case "Rosnąco po dacie":
                    Items = new ObservableCollection<DocumentViewModel>(Items.OrderBy(i => i.Date));
                    break;
                case "Malejąco po dacie":
                    Items = new ObservableCollection<DocumentViewModel>(Items.OrderByDescending(i => i.Date));
                    break;
                default:
                    return;
            }

            _appSettings.SortBy = sortBy;
            _appSettings.Save();
        }

        /// <summary>
        /// Settings are read again so the popup opens with the last saved dates. The handlers run
        /// later, when a popup button is clicked.
        /// </summary>
        public Command FilterOrders => new Command(async () => {
            _appSettings.Read();

            var dFilter = new DateFilterPopup(_appSettings.DocumentsFilterStartDate, _appSettings.DocumentsFilterEndDate);
            dFilter.OnOkClicked += (se, val) => {
                var (startDate, endDate) = val;
                _appSettings.DocumentsFilterStartDate = startDate;
                _appSettings.DocumentsFilterEndDate = endDate;
                _appSettings.FilterOn = true;
                _appSettings.Save();

                // Filters from the full list, so widening the range brings back documents an
                // earlier filter hid; both bounds are inclusive.
                Items = new ObservableCollection<DocumentViewModel>(ItemsHelper.Where(x => x.Date >= startDate && x.Date <= endDate));
            };
            dFilter.OnCancelClicked += (se, val) => { };
            dFilter.OnClearFilterClicked += (se, val) => {
                _appSettings.DocumentsFilterStartDate = DateTime.Today;
                _appSettings.DocumentsFilterEndDate = DateTime.Today;
                _appSettings.FilterOn = false;
                _appSettings.Save();

                // Items becomes the same collection object as ItemsHelper, not a copy.
                Items = ItemsHelper;
            };

            await PopupNavigation.PushAsync(dFilter);
        });
        #endregion

        #region Synchronization
        public Command SynchronizeOrders => new Command(async () => {
            // When every synchronization flag is off, the user is told so and nothing is
            // contacted.
            if (!_appSettings.SynchronizeZD
            && !_appSettings.SynchronizeZK
            && !_appSettings.SynchronizeWZ_K
            && !_appSettings.SynchronizePZ_K
            && !_appSettings.SynchronizePA_K
            && !_appSettings.SynchronizeFS_K
            && !_appSettings.SynchronizeFZ_K
            && !_appSettings.SynchronizeMW_K
            && !_appSettings.SynchronizeRW_K) {
                await CoreMethods.DisplayAlert("Informacja", "Nie synchronizujesz żadnego typu dokumentów", "ok");
                return;
            }

            try {
                _userDialogs.ShowLoading("Synchronizacja");
                // The sync runs on a worker thread; settings are read again afterwards because it
                // may have changed them.
                await Task.Run(async () => await _clientService.GetOrdersDb());
                await CoreMethods.DisplayAlert("Informacja", "Synchronizacja zakończona", "Ok");
                _appSettings.Read();
            }
            catch (TimeoutException) {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                });
            }
            catch (System.Net.WebException) {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                });
            }
            catch (EndpointNotFoundException) {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                });
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                Device.BeginInvokeOnMainThread(async () => {
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                });
            }
            finally {
                // Reloads the list after both success and failure, and only then hides the loading
                // dialog.
                await LoadDocuments(Input);
                _userDialogs.HideLoading();
            }
        });
        #endregion

        /// <summary>
        /// Builds all eight toolbar items on each call and shows four of them: open, send, delete
        /// and cancel while selecting, otherwise select several, select all, sort and filter.
        /// </summary>
        private void ReplaceToolbar(bool selectMode)
        {
            var selectMany = new ToolbarItem
            {
                Text = "Zaznacz kilka",
                Order = ToolbarItemOrder.Secondary,
                Command = SelectMany
            };
            var selectAll = new ToolbarItem
            {
                Text = "Zaznacz wszystkie",
                Order = ToolbarItemOrder.Secondary,
                Command = SelectAll
            };
            var sendMany = new ToolbarItem
            {
                Text = "Wyślij",
                Order = ToolbarItemOrder.Secondary,
                Command = SendManyDocument
            };
            var removeMany = new ToolbarItem
            {
                Text = "Usuń",
                Order = ToolbarItemOrder.Secondary,
                Command = DeleteManyDocument
            };
            var cancelMany = new ToolbarItem
            {
                Text = "Anuluj zaznaczanie",
                Order = ToolbarItemOrder.Secondary,
                Command = CancelSelection
            };
            var openMany = new ToolbarItem
            {
                Text = "Otwórz",
                Order = ToolbarItemOrder.Secondary,
                Command = OpenManyDocument
            };
            var filterMany = new ToolbarItem
            {
                Text = "Filtrowanie",
                Order = ToolbarItemOrder.Secondary,
                Command = FilterOrders
            };
            var sortMany = new ToolbarItem
            {
                Text = "Sortuj",
                Order = ToolbarItemOrder.Secondary,
                Command = SortOrders
            };

            CurrentPage.ToolbarItems.Clear();

            if (selectMode) {
                CurrentPage.ToolbarItems.Add(openMany);
                CurrentPage.ToolbarItems.Add(sendMany);
                CurrentPage.ToolbarItems.Add(removeMany);
                CurrentPage.ToolbarItems.Add(cancelMany);
            } else {
                CurrentPage.ToolbarItems.Add(selectMany);
                CurrentPage.ToolbarItems.Add(selectAll);
                CurrentPage.ToolbarItems.Add(sortMany);
                CurrentPage.ToolbarItems.Add(filterMany);
            }
        }

        /// <summary>
        /// Every selection command goes through here, so the mode flag, the toolbar and IsEmpty
        /// always change together.
        /// </summary>
        private void SelectMode(bool selectMode)
        {
            IsSelectMode = selectMode;
            ReplaceToolbar(IsSelectMode);
            IsEmpty = !Items.Any();
        }
    }
}
