/*
 * Lists the app's documents of one DocumentType, fetched from IDocumentService and mapped by
 * AutoMapper into DocumentViewModel rows, and reloads them whenever the page appears or the search
 * text changes. The selection lives as ids in _selectedIds, not in the rows, because each load
 * replaces every row object; LoadDocuments reapplies it. SelectMode switches between browsing and
 * select mode, rebuilding the toolbar and, on leaving, clearing the selection. Remove and Send
 * change documents through the service and then start a fresh load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Acr.UserDialogs;
using AutoMapper;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    /// <summary>
    /// Page model for the app's own documents of one type: search, selection, the row menu and
    /// the creation of a new document.
    /// </summary>
    public class DocumentListPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Set by Init from the init data; if that is not a DocumentType it stays
        /// default(DocumentType).
        /// </summary>
        private DocumentType _documentType;
        private readonly IDocumentService _documentService;
        private readonly IUserDialogs _userDialogs;
        private readonly IMapper _mapper;
        private readonly List<string> _selectedIds = new List<string>();

        public DocumentListPageModel(IDocumentService documentService, IUserDialogs userDialogs, IMapper mapper)
        {
            _documentService = documentService;
            _userDialogs = userDialogs;
            _mapper = mapper;
        }

        public string EmptyListText => "Brak dokumentów";

        private string _input;
        public string Input {
            get => _input;
            set {
                // Ordinal comparison: only a real change reloads, though going from null to empty
                // text counts as one.
                if (string.Equals(_input, value, StringComparison.Ordinal))
                    return;

                _input = value;
                RaisePropertyChanged();
                // The load is not awaited, so fast typing can start several at once; whichever
                // finishes last sets Items.
                LoadDocuments();
            }
        }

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

        private bool _isEmpty;
        public bool IsEmpty {
            get => _isEmpty;
            set {
                if (_isEmpty == value)
                    return;

                _isEmpty = value;
                RaisePropertyChanged();
            }
        }

        private bool _isSelectMode;
        public bool IsSelectMode {
            get => _isSelectMode;
            set {
                if (_isSelectMode == value)
                    return;

                _isSelectMode = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<DocumentViewModel> _items = new ObservableCollection<DocumentViewModel>();
        public ObservableCollection<DocumentViewModel> Items {
            get => _items;
            set {
                if (Equals(_items, value))
                    return;

                _items = value;
                RaisePropertyChanged();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData is DocumentType type) {
                _documentType = type;
                CurrentPage.Title = _documentType.GetDescription();
            }
        }

        /// <summary>
        /// Reloads on every appearance, including the return from a pushed detail page.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            LoadDocuments();
        }

        /// <summary>
        /// async void: callers cannot wait for it, and errors are shown here as an alert instead of
        /// reaching them.
        /// </summary>
        private async void LoadDocuments()
        {
            IsLoading = true;
            try {
                Items = _mapper.Map<ObservableCollection<DocumentViewModel>>(await _documentService.GetDocuments(_documentType, Input));
                // Restores the selection on the new row objects: a row is ticked when its id is in
                // _selectedIds.
                foreach (var item in Items)
                    item.IsSelected = _selectedIds.Contains(item.Id);
            }
            catch (Exception ex) {
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
            finally {
                // Runs after a failed load as well; Items then keeps its previous collection,
                // which is empty on the first load, so the empty text shows.
                IsLoading = false;
                IsEmpty = !Items.Any();
            }
        }

        /// <summary>
        /// The new document is mapped to a view model and handed to the detail page as its init
        /// data; any failure plays the error sound and shows the message.
        /// </summary>
        public Command CreateDocument => new Command(async () => {
            try {
                var document = _documentService.CreateDocument(_documentType);
                await CoreMethods.PushPageModel<DocumentDetailPageModel>(_mapper.Map<DocumentViewModel>(document));
            }
            catch (Exception ex) {
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }
        });

        /// <summary>
        /// In select mode a tap flips the row and mirrors the flip in _selectedIds; otherwise it
        /// opens the document.
        /// </summary>
        public Command<DocumentViewModel> ItemTapped => new Command<DocumentViewModel>(async (doc) => {
            if (IsSelectMode) {
                doc.IsSelected = !doc.IsSelected;
                if (doc.IsSelected)
                    _selectedIds.Add(doc.Id);
                else
                    _selectedIds.Remove(doc.Id);
                return;
            }
            await CoreMethods.PushPageModel<DocumentDetailPageModel>(doc);
        });

        public Command<DocumentViewModel> ShowContextMenu => new Command<DocumentViewModel>(async (doc) => {
            // A sent document is offered only "Usuń". The sheet returns the chosen button's text,
            // so "Anuluj" or a dismissal matches no case and does nothing.
            var selected = doc.IsSent
                ? await CoreMethods.DisplayActionSheet(doc.Id, "Anuluj", null, "Usuń")
                : await CoreMethods.DisplayActionSheet(doc.Id, "Anuluj", null, "Usuń", "Wyślij");

            switch (selected) {
                case "Usuń":
                    if (await CoreMethods.DisplayAlert(doc.Id, "Czy na pewno chcesz usunąć dokument?", "Tak", "Nie"))
                        await Remove(new[] { doc.Id });
                    break;
                case "Wyślij":
                    if (await CoreMethods.DisplayAlert(doc.Id, "Czy na pewno chcesz wysłać dokument?", "Tak", "Nie"))
                        await Send(new[] { doc.Id });
                    break;
            }
        });

        /// <summary>
        /// Enters select mode with nothing ticked; ignored while the list is empty.
        /// </summary>
        public Command SelectMany => new Command(() => {
            if (!IsEmpty)
                SelectMode(true);
        });

        /// <summary>
        /// Ticks only the rows now loaded, so with a search only the matching documents join the
        /// selection; ids already listed are not added twice.
        /// </summary>
        public Command SelectAll => new Command(() => {
            if (IsEmpty)
                return;

            SelectMode(true);
            foreach (var item in Items) {
                item.IsSelected = true;
                if (!_selectedIds.Contains(item.Id))
                    _selectedIds.Add(item.Id);
            }
        });

        public Command CancelSelection => new Command(() => SelectMode(false));

        /// <summary>
        /// A snapshot of the ids goes to Send; select mode then ends whether or not the user
        /// confirmed, which clears the selection.
        /// </summary>
        public Command SendManyDocument => new Command(async () => {
            if (await CoreMethods.DisplayAlert("Wysyłanie", $"Czy chcesz wysłać wszystkie zaznaczone elementy? ({_selectedIds.Count})", "Tak", "Nie"))
                await Send(_selectedIds.ToList());
            SelectMode(false);
        });

        public Command DeleteManyDocument => new Command(async () => {
            if (await CoreMethods.DisplayAlert("Usuwanie", $"Czy chcesz usunąć wszystkie zaznaczone elementy? ({_selectedIds.Count})", "Tak", "Nie"))
                await Remove(_selectedIds.ToList());
            SelectMode(false);
        });

        /// <summary>
        /// Removes the documents one after another through the service, then starts a reload
        /// without waiting for it.
        /// </summary>
        private async Task Remove(IEnumerable<string> ids)
        {
            foreach (var id in ids)
                _documentService.RemoveDocument(id);
            LoadDocuments();
        }

        /// <summary>Sends the documents one by one; a document already sent is not sent again.</summary>
        private async Task Send(IEnumerable<string> ids)
        {
            _userDialogs.ShowLoading("Wysyłanie");
            // Each send runs on a pool thread and is awaited before the next; the first failure
            // ends the loop, and the later ids stay unsent.
            try {
                // Only ids with an unsent row in the loaded Items go out: with A unsent, B sent
                // and C hidden by the search, only A is sent.
                foreach (var id in ids.Where(id => Items.Any(x => x.Id == id && !x.IsSent)))
                    await Task.Run(async () => await _documentService.SendDocument(id));
            }
            catch (TimeoutException) {
                // A timeout gets its own message, as does an unreachable endpoint below; every
                // other exception shows its own text.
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
                // Always hides the loading dialog and reloads, so the list reflects what the
                // service changed before any failure.
                _userDialogs.HideLoading();
                LoadDocuments();
            }
        }

        /// <summary>Select mode shows the actions on the selection instead of the selecting ones.</summary>
        private void SelectMode(bool selectMode)
        {
            IsSelectMode = selectMode;
            if (!selectMode) {
                _selectedIds.Clear();
                foreach (var item in Items)
                    item.IsSelected = false;
            }
            // All toolbar items of the page are replaced each time, so repeated calls never stack
            // duplicates.
            CurrentPage.ToolbarItems.Clear();
            if (selectMode) {
                CurrentPage.ToolbarItems.Add(new ToolbarItem { Text = "Wyślij", Order = ToolbarItemOrder.Secondary, Command = SendManyDocument });
                CurrentPage.ToolbarItems.Add(new ToolbarItem { Text = "Usuń", Order = ToolbarItemOrder.Secondary, Command = DeleteManyDocument });
                CurrentPage.ToolbarItems.Add(new ToolbarItem { Text = "Anuluj zaznaczanie", Order = ToolbarItemOrder.Secondary, Command = CancelSelection });
            } else {
                CurrentPage.ToolbarItems.Add(new ToolbarItem { Text = "Zaznacz kilka", Order = ToolbarItemOrder.Secondary, Command = SelectMany });
                CurrentPage.ToolbarItems.Add(new ToolbarItem { Text = "Zaznacz wszystkie", Order = ToolbarItemOrder.Secondary, Command = SelectAll });
            }
        }
    }
}
