/*
 * Drives an article search screen: text typed into the search field, or returned by another page,
 * becomes article lookups whose results are bound to the list. The constructor builds Stream,
 * which reacts to each Barcode change once typing pauses and turns it into an async lookup.
 * ViewIsAppearing subscribes to Stream and also runs an immediate LoadArticles; ViewIsDisappearing
 * disposes the subscription. Commands open article details or hand the tapped article back to the
 * caller in selectable mode, toggle the keyboard, open the scanner after a camera permission
 * check, copy warehouse stock values into local articles, and print labels. Lookups run off the UI
 * thread and assign Items from there or through the main thread.
 */
using Acr.UserDialogs;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages;
using MobileAppMvvm.Pages.UserControls.Entry;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class ArticleListPageModel : FreshBasePageModel
    {
        private IObservable<IEnumerable<Article>> stream; //Observable
        private IDisposable subscriber; //subscriber

        private readonly IUserDialogs _userDialogs;
        private readonly IDataService _dataService;
        private readonly IArticleService _articleService;
        private readonly IClientService _clientService;
        private AppSettings _appSettings;

        public IObservable<IEnumerable<Article>> Stream
        {
            get { return stream; }
            set
            {
                if (System.Object.Equals(stream, value)) return;
                stream = value;
                RaisePropertyChanged(nameof(Stream));
            }
        }

        public IDisposable Subscriber
        {
            get { return subscriber; }
            set
            {
                if (System.Object.Equals(subscriber, value)) return;
                subscriber = value;
                RaisePropertyChanged(nameof(Subscriber));
            }
        }

        /// <summary>
        /// Looks the control up by name on the current page at every access, so it is only usable
        /// once CurrentPage exists.
        /// </summary>
        public CustomEntry SearchInput => this.CurrentPage.FindByName<CustomEntry>("SearchInput");

        private string barcode;

        public string Barcode
        {
            get { return barcode; }
            set
            {
                if (string.Equals(barcode, value, StringComparison.Ordinal)) return;
                barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        private bool isSelectable;

        public bool IsSelectable
        {
            get => isSelectable;
            set
            {
                if (isSelectable == value) return;
                isSelectable = value;
                RaisePropertyChanged(nameof(IsSelectable));
            }
        }

        private bool isLoading;

        public bool IsLoading
        {
            get => isLoading;
            set
            {
                if (isLoading == value) return;
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        private bool isKeyboardVisible;

        public bool IsKeyboardVisible
        {
            get => isKeyboardVisible;
            set
            {
                if (isKeyboardVisible == value) return;
                isKeyboardVisible = value;
                // Also notifies ToggleKeyboard, so bindings re-read that property and get a fresh
                // Command from its getter.
                RaisePropertyChanged(nameof(ToggleKeyboard));
                RaisePropertyChanged(nameof(IsKeyboardVisible));
            }
        }

        private bool isShowKeyboardEnabled;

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

        private IEnumerable<Article> items;

        public IEnumerable<Article> Items
        {
            get { return items; }
            set
            {
                if (Object.Equals(items, value)) return;
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        private int rotationDegrees;

        public int RotationDegrees
        {
            get { return rotationDegrees; }
            set
            {
                if (rotationDegrees == value) return;
                rotationDegrees = value;
                RaisePropertyChanged(nameof(RotationDegrees));
            }
        }

        private bool isUpdated;

        public bool IsUpdated
        {
            get { return isUpdated; }
            set
            {
                if (isUpdated == value) return;
                isUpdated = value;
                RaisePropertyChanged(nameof(IsUpdated));
            }
        }

        private bool isSelectMode;

        public bool IsSelectMode
        {
            get { return isSelectMode; }
            set
            {
                if (isSelectMode == value) return;
                isSelectMode = value;
                RaisePropertyChanged(nameof(IsSelectMode));
            }
        }

        private string location2Description;

        public string Location2Description
        {
            get => location2Description;
            set
            {
                if (string.Equals(location2Description, value, StringComparison.Ordinal)) return;
                location2Description = value;
                RaisePropertyChanged(nameof(Location2Description));
            }
        }

        private string location3Description;

        public string Location3Description
        {
            get => location3Description;
            set
            {
                if (string.Equals(location3Description, value, StringComparison.Ordinal)) return;
                location3Description = value;
                RaisePropertyChanged(nameof(Location3Description));
            }
        }

        public ArticleListPageModel(IDataService dataService, IUserDialogs userDialogs, IArticleService articleService, AppSettings appSettings, IClientService clientService)
        {
            _dataService = dataService;
            _userDialogs = userDialogs;
            _articleService = articleService;
            _appSettings = appSettings;
            _clientService = clientService;

            _appSettings.Read();
            IsShowKeyboardEnabled = _dataService.IsShowVirtualKeyboardEnabled();
            IsKeyboardVisible = IsShowKeyboardEnabled;
            // Only PropertyChanged events for Barcode are used, and Throttle lets one through only
            // after Barcode has been quiet for 1000 ms. Typing "1", "12" and "123" within a few
            // hundred milliseconds gives a single lookup. Concat runs the resulting lookups one
            // after another in arrival order, so a slow lookup delays the next instead of
            // overlapping it.
            Stream =
                    //połączenie strumieni
                    Observable.Concat(
                        //ściagniecie artykułów
                        Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                            .Where(x => x.EventArgs.PropertyName == "Barcode")
                            // przesuniecie w czasie aby uniknac błedów
                            .Throttle(TimeSpan.FromMilliseconds(1000))

                            //zmiana na zapytanie Api
                            .Select(_ => Observable.FromAsync(async cts =>
                        {
                            // The lookup reads the current Barcode, not the value carried by the
                            // event. If it throws, IsLoading stays true until the subscriber's
                            // error handler resets it.
                            IsLoading = true;

                            IEnumerable<Article> data = null;
                            // Text shorter than QuantityCharToSearchArticle skips the lookup and
                            // yields an empty list, which clears the list. With a minimum of 3,
                            // "12" clears it and "123" searches.
                            if (!string.IsNullOrEmpty(Barcode) && Barcode.Length >= _appSettings.QuantityCharToSearchArticle)
                            {
                                if (_appSettings.SearchArticleForDeliveryCode && !string.IsNullOrEmpty(Barcode))
                                {
                                    IEnumerable<ArticleDeliveryStock> delivery = await _articleService.GetArticleForDelivery(Barcode);
                                    // Exactly one delivery match searches by that delivery's
                                    // article symbol. Zero or several matches fall back to
                                    // searching by the typed text itself.
                                    if (delivery.Count() == 1)
                                    {
                                        data = await _articleService.GetArticles(delivery.First().ArticleSymbol);
                                    }
                                    else
                                    {
                                        data = await _articleService.GetArticles(Barcode);
                                    }
                                }
                                else
                                {
                                    data = await _articleService.GetArticles(Barcode);
                                }
                            }

                            IsLoading = false;
                            // A cancelled lookup and a skipped one both produce an empty list
                            // rather than null, so subscribers never receive null.
                            return cts.IsCancellationRequested ? new List<Article>() : (data ?? new List<Article>());
                        })));
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // Selectable mode is on only when the init data is a boxed bool equal to true. Null or
            // any other object leaves it off.
            IsSelectable = initData is bool && (bool)initData;
            // With the description flag off, the location fields get fixed default labels instead
            // of the configured names.
            Location2Description = _appSettings.isLocation2Description ? _appSettings.Location2 : "Pole własne 1";
            Location3Description = _appSettings.isLocation3Description ? _appSettings.Location3 : "Pole własne 2";
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
            // A non-string result gives null. The assignment raises PropertyChanged for Barcode,
            // which feeds the throttled lookup while a subscription is active.
            Barcode = returnedData as string;
        }


        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Each appearance makes a new subscription; ViewIsDisappearing disposes it, so the two
            // must stay paired to avoid duplicate lookups.
            // Results arrive on a pool thread and are shown on the main thread; a failed lookup
            // ends the loading and shows its error.
            Subscriber = Stream.Subscribe(items =>
            {
                Device.BeginInvokeOnMainThread(() => Items = items);
            }, ex => Device.BeginInvokeOnMainThread(async () =>
            {
                IsLoading = false;
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }));
            // Loads at once, without the one-second throttle. A null Barcode loads the full list,
            // while an empty string only focuses the search field (see LoadArticles).
            await LoadArticles(Barcode);
        }
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // After disposal, a throttled lookup still pending no longer reaches Items.
            Subscriber.Dispose();
        }

        public Command<Article> ItemTapped
        {
            get
            {
                return new Command<Article>(async (item) =>
                {
                    // Outside selectable mode a tap opens the article's details, but only when the
                    // settings allow editing articles.
                    if (!IsSelectable)
                    {
                        if (_appSettings.UPS_CanEditArticle)
                        {
                            await CoreMethods.PushPageModel<ArticleDetailPageModel>(item);
                        }
                        else
                        {
                            await CoreMethods.DisplayAlert("Informacja", "Nie masz uprawnień do edycji towarów i drukowania etykiet", "ok");
                        }

                        return;
                    }
                    // In selectable mode the tapped article is passed back through PopPageModel to
                    // the page model that pushed this one.
                    SearchInput.Focus();
                    await CoreMethods.PopPageModel(item, false, true);
                });
            }
        }
        public Command BarcodeCompleted
        {
            get
            {
                return new Command(() =>
                {
                    // Returns focus to the search field when entry completes, ready for the next
                    // code.
                    SearchInput.Focus();
                });
            }
        }
        public Command AddArticle
        {
            get
            {
                return new Command(() =>
                {
                    if (_appSettings.UPS_CanAddNewArticle)
                    {
                        // The true init data is what ArticleDetailPageModel receives for a new
                        // article. Neither navigation nor the alert is awaited here.
                        CoreMethods.PushPageModel<ArticleDetailPageModel>(true);
                    }
                    else
                    {
                        CoreMethods.DisplayAlert("Informacja", "Nie masz uprawnień do dodawania nowych towarów", "ok");
                    }

                });
            }
        }

        public Command ToggleKeyboard
        {
            get
            {
                return new Command(() =>
                {
                    // Each branch acts on the keyboard first and then flips the flag, so the flag
                    // follows the state just requested.
                    if (IsKeyboardVisible)
                    {
                        SearchInput.HideKeyboard();
                        IsKeyboardVisible = !IsKeyboardVisible;
                    }
                    else
                    {
                        SearchInput.ShowKeyboard();
                        IsKeyboardVisible = !IsKeyboardVisible;
                    }
                });
            }
        }

        public Command OpenScanner
        {
            get
            {
                return new Command(async () =>
                {
                    var status = await PermissionHelper.CheckPermission(Permission.Camera);


                    // Any status other than Granted plays the error sound and explains that the
                    // camera is unavailable. Only Granted opens the scanner.
                    if (status != PermissionStatus.Granted)
                    {
                        DependencyService.Get<IAudio>().PlaySound();
                        await CoreMethods.DisplayAlert("Informacja", "Aplikacja nie ma dostępu do aparatu", "ok");
                    }

                    if (status == PermissionStatus.Granted)
                    {
                        await CoreMethods.PushPageModel<ScannerPageModel>(true);
                    }
                });
            }
        }

        public Command RefreshArticles
        {
            get
            {
                return new Command(async () =>
                {
                    Exception error = null;
                    try
                    {
                        //rotate
                        RotationDegrees = 180;

                        // Fetches stock levels for the warehouse named in settings, then compares
                        // each one with the stored article. Symbols with no stored article are
                        // skipped.
                        var stockDictionary = await _articleService.GetStocksForArticles(_appSettings.MagName);

                        foreach (var stock in stockDictionary)
                        {
                            var article = await _articleService.GetArticleForRefreshing(stock.ArticleSymbol);
                            if (article == null) continue;
                            // IsUpdated is overwritten for every compared article, so after the
                            // loop it reflects only the last one. With stocks A:5 and B:3 against
                            // stored A:4 and B:3, A is updated but IsUpdated ends false.
                            IsUpdated = stock.Stock != article.Stock;

                            if (IsUpdated)
                            {
                                article.Stock = stock.Stock;
                                // Each update is awaited, so the reload reads the new values.
                                await _articleService.UpdateArticleStock(article.Symbol, stock.Stock, CancellationToken.None);
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // An exception stops the loop. Updates already written stay in place, and
                        // the error is shown after the reload.
                        error = e;
                    }
                    finally
                    {
                        // Reloads with the current code so the list shows the new stock values;
                        // a failed update says so instead of the toast.
                        await ReloadArticles(Barcode);
                        if (error == null)
                            DependencyService.Get<IMessage>().MakeToast("Zaktualizowano stany magazynowe");
                        else
                        {
                            DependencyService.Get<IAudio>().PlaySound();
                            await CoreMethods.DisplayAlert("Błąd", error.Message, "Ok");
                        }
                        RotationDegrees = 0;
                    }
                });
            }
        }

        private async Task ReloadArticles(string search)
        {
            // Null becomes an empty search, which the service call gets as the full-list query.
            search = search ?? "";
            try
            {
                // Searches the text exactly as given, without the delivery code step or the
                // loading dialog used by LoadArticles. Items is assigned from the pool thread.
                await Task.Run(async () =>
                {
                    var articles = await _articleService.GetArticles(search);
                    Items = articles;
                });
            }
            catch (Exception e)
            {
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "Ok");
            }
        }

        private async Task LoadArticles(string search)
        {
            // Only an exact empty string short-circuits. A null search continues and loads the
            // full list.
            if (search != null && search.Equals(""))
            {
                SearchInput.Focus();
                return;
            }

            try
            {
                _userDialogs.ShowLoading("Ładowanie");
                // The lookup reads the Barcode property, not the search parameter; the parameter
                // only decides whether to load at all.
                await Task.Run(async () =>
                {
                    // Same delivery code rule as the stream: exactly one delivery match searches
                    // by its article symbol, otherwise by Barcode.
                    if (_appSettings.SearchArticleForDeliveryCode && !string.IsNullOrEmpty(Barcode))
                    {
                        IEnumerable<ArticleDeliveryStock> delivery = await _articleService.GetArticleForDelivery(Barcode);
                        if (delivery.Count() == 1)
                        {
                            Items = await _articleService.GetArticles(delivery.First().ArticleSymbol);
                        }
                        else
                        {
                            Items = await _articleService.GetArticles(Barcode);
                        }
                    }
                    else
                    {
                        // Without a Barcode, an empty search string is sent, which loads the full
                        // list.
                        if (string.IsNullOrEmpty(Barcode))
                        {
                            Items = await _articleService.GetArticles("");
                        }
                        else
                        {
                            Items = await _articleService.GetArticles(Barcode);
                        }


                    }
                });
            }
            catch (Exception e)
            {
                // The dialog is hidden before the alert so it does not cover the message. Finally
                // hides it again, whatever the outcome.
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", e.Message, "Ok");
            }
            finally
            {
                // Focus returns to the search field whether or not the load succeeded.
                SearchInput.Focus();
                _userDialogs.HideLoading();
            }
        }

        public Command<Article> ShowContextMenu => new Command<Article>(async (art) =>
                {
                    // The label option is offered only when a mobile printer is enabled in
                    // settings.
                    if (!_appSettings.UseMobilePrinter)
                    {
                        await CoreMethods.DisplayAlert("Informacja", "Nie wybrano drukarki", "ok");
                    }
                    else
                    {
                        // The sheet is titled with the article's Id and has a single print option.
                        // Cancel or dismissal returns something other than the print text, so
                        // nothing happens.
                        var action = await CoreMethods.DisplayActionSheet(art.Id.ToString(), "Anuluj", null, new string[] { "Drukuj etykietę" });

                        if (action == "Drukuj etykietę")
                        {
                            // Runs the label printing through the PrintLabel command so its own
                            // checks and error handling apply.
                            if (PrintLabel.CanExecute(art))
                            {
                                PrintLabel.Execute(art);
                            }
                        }
                    }

                });

        public Command<Article> PrintLabel
        {
            get
            {
                return new Command<Article>(async (art) =>
                {
                    // An article without a primary barcode is refused before any printing work
                    // starts.
                    if (string.IsNullOrEmpty(art.PrimaryBarcode))
                    {
                        await CoreMethods.DisplayAlert("Informacja", "Artykuł nie posiada podstwowego kodu kreskowego", "ok");
                    }
                    else
                    {
                        // Only symbol, primary barcode, name and location are copied, so the print
                        // call receives just these four fields.
                        var newArticle = new Article()
                        {
                            Symbol = art.Symbol,
                            PrimaryBarcode = art.PrimaryBarcode,
                            Name = art.Name,
                            Location = art.Location

                        };

                        _userDialogs.ShowLoading("Przygotowanie wydruku...");
                        try
                        {
                            await Task.Run(async () =>
                            {
                                await _articleService.PrintLabel(newArticle);
                            });
                        }
                        catch (Exception e)
                        {
                            // The exception is caught after the Task.Run await, and the alert is
                            // posted to the main thread so it appears on the UI.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                DependencyService.Get<IAudio>().PlaySound();
                                await CoreMethods.DisplayAlert("Błąd", e.Message, "ok");
                            });

                        }
                        finally
                        {
                            // The loading dialog is hidden on both success and failure.
                            _userDialogs.HideLoading();
                        }
                    }
                });
            }
        }
    }
}
