/*
 * Drives an article form used both to edit an existing article and to create a new one, and the
 * mode depends on what Init receives. An Article fills the bound fields and sets ToEdit; anything
 * else is read as a barcode string for a new article. Init loads the group names into Groups and
 * completes _groupsLoaded in its finally block, and ViewIsAppearing waits on that before it
 * selects the article's group in the picker. Permission flags on the shared AppSettings disable
 * page controls found by name. The commands then act on the bound properties: SaveSettings sends
 * them to the article service as an edit or a create, while ShowStocks, DownloadAndShowPicture and
 * PrintSettings act only in edit mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages;
using Xamarin.Forms;
using MobileAppMvvm.Services.Interfaces;
using CommonM.Models;
using Rg.Plugins.Popup.Services;
using MobileAppMvvm.Pages.Popups;
using MobileAppMvvm.Interfaces;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Plugin.InputKit;

namespace MobileAppMvvm.PageModels
{
    /// <summary>
    /// FreshMvvm page model whose bindable properties all follow one pattern: the setter returns
    /// early when the value is unchanged and raises PropertyChanged only on a real change.
    /// </summary>
    public class ArticleDetailPageModel : FreshMvvm.FreshBasePageModel
    {
        private AppSettings _appSettings;

        /// <summary>
        /// Holds the injected AppSettings; the flags and ProxyType read throughout the class come
        /// from this instance after the constructor has called Read on it.
        /// </summary>
        public AppSettings _settings
        {
            get { return _appSettings; }
            set
            {
                // The static object.Equals treats two nulls as equal, so setting null over null
                // raises nothing.
                if (Equals(_appSettings, value))
                    return;

                _appSettings = value;
                RaisePropertyChanged(nameof(_settings));
            }
        }

        private readonly IUserDialogs _userDialogs;
        private Article _article;

        /// <summary>
        /// Set only when Init receives an Article, and stays null in create mode; ViewIsAppearing
        /// reads it with ?. while PrintSettings reads it only after checking that ToEdit is true.
        /// </summary>
        public Article article
        {
            get { return _article; }
            set
            {
                if (Equals(_article, value))
                    return;

                _article = value;
                RaisePropertyChanged(nameof(article));
            }
        }

        private readonly IClientService _clientService;
        private readonly IArticleService _articleService;
        private readonly ISettingsService _settingsService;

        /// <summary>
        /// Filled by Init from the article service, or with a single empty string for the
        /// Baselinker proxy; ViewIsAppearing and SaveSettings both test its Count.
        /// </summary>
        private ObservableCollection<string> _groups = new ObservableCollection<string>();
        /// <summary>
        /// Completed once in Init's finally block, so ViewIsAppearing's await resumes whether the
        /// group load succeeded or failed; TrySetResult does not throw if the task is already
        /// completed.
        /// </summary>
        private readonly TaskCompletionSource<bool> _groupsLoaded = new TaskCompletionSource<bool>();

        private string _name;

        public string Name
        {
            get { return _name; }
            set
            {
                // Ordinal comparison is case-sensitive, so "abc" replacing "ABC" counts as a
                // change and raises a notification.
                if (string.Equals(_name, value, StringComparison.Ordinal))
                    return;

                _name = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        private string _symbol;

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (string.Equals(_symbol, value, StringComparison.Ordinal))
                    return;

                _symbol = value;
                RaisePropertyChanged(nameof(Symbol));
            }
        }

        private string _barcode;

        public string Barcode
        {
            get { return _barcode; }
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                    return;

                _barcode = value;
                RaisePropertyChanged(nameof(Barcode));
            }
        }

        private string _optionalBarcode;

        public string OptionalBarcode
        {
            get { return _optionalBarcode; }
            set
            {
                if (string.Equals(_optionalBarcode, value, StringComparison.Ordinal))
                    return;

                _optionalBarcode = value;
                RaisePropertyChanged(nameof(OptionalBarcode));
            }
        }

        /// <summary>
        /// Written only by SaveSettings, as the decimal text of Index, just before it is sent to
        /// the article service.
        /// </summary>
        private string _groupId;

        public string GroupId
        {
            get { return _groupId; }
            set
            {
                if (string.Equals(_groupId, value, StringComparison.Ordinal))
                    return;

                _groupId = value;
                RaisePropertyChanged(nameof(GroupId));
            }
        }

        /// <summary>
        /// Taken from the picker's selected item in SaveSettings; when nothing is selected it keeps
        /// its earlier value, which is null on a fresh form.
        /// </summary>
        private string _groupName;

        public string GroupName
        {
            get { return _groupName; }
            set
            {
                if (string.Equals(_groupName, value, StringComparison.Ordinal))
                    return;

                _groupName = value;
                RaisePropertyChanged(nameof(GroupName));
            }
        }

        /// <summary>
        /// In edit mode parsed from article.GroupId, with null or empty giving 0; e.g. GroupId "7"
        /// gives Index 7, which SaveSettings turns back into GroupId "7".
        /// </summary>
        private int _index;

        public int Index
        {
            get { return _index; }
            set
            {
                if (_index == value)
                    return;

                _index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        /// <summary>
        /// The symbol the article had when loaded; the form never changes it, and EditArticle
        /// receives it next to the possibly edited Symbol.
        /// </summary>
        private string _startSymbol;

        public string StartSymbol
        {
            get { return _startSymbol; }
            set
            {
                if (string.Equals(_startSymbol, value, StringComparison.Ordinal))
                    return;

                _startSymbol = value;
                RaisePropertyChanged(nameof(StartSymbol));
            }
        }

        private string _location;

        public string Location
        {
            get { return _location; }
            set
            {
                if (string.Equals(_location, value, StringComparison.Ordinal))
                    return;

                _location = value;
                RaisePropertyChanged(nameof(Location));
            }
        }

        private string _location2;

        public string Location2
        {
            get { return _location2; }
            set
            {
                if (string.Equals(_location2, value, StringComparison.Ordinal))
                    return;

                _location2 = value;
                RaisePropertyChanged(nameof(Location2));
            }
        }

        private string _location3;

        public string Location3
        {
            get { return _location3; }
            set
            {
                if (string.Equals(_location3, value, StringComparison.Ordinal))
                    return;

                _location3 = value;
                RaisePropertyChanged(nameof(Location3));
            }
        }

        /// <summary>
        /// Label text for the second location field: the configured name when
        /// isLocation2Description is set, otherwise a fixed default.
        /// </summary>
        private string _location2Description;

        public string Location2Description
        {
            get { return _location2Description; }
            set
            {
                if (string.Equals(_location2Description, value, StringComparison.Ordinal))
                    return;

                _location2Description = value;
                RaisePropertyChanged(nameof(Location2Description));
            }
        }

        private string _location3Description;

        public string Location3Description
        {
            get { return _location3Description; }
            set
            {
                if (string.Equals(_location3Description, value, StringComparison.Ordinal))
                    return;

                _location3Description = value;
                RaisePropertyChanged(nameof(Location3Description));
            }
        }

        /// <summary>
        /// True only after Init has received a non-null Article; it picks EditArticle over
        /// CreateArticle and gates the picture, stock and print commands.
        /// </summary>
        private bool _toEdit;

        public bool ToEdit
        {
            get { return _toEdit; }
            set
            {
                if (_toEdit == value)
                    return;

                _toEdit = value;
                RaisePropertyChanged(nameof(ToEdit));
            }
        }

        /// <summary>
        /// Copied from settings in edit mode only, so it stays false while creating a new article.
        /// </summary>
        private bool _isSyncOptionalDeliveryCode;

        public bool IsSyncOptionalDeliveryCode
        {
            get { return _isSyncOptionalDeliveryCode; }
            set
            {
                if (_isSyncOptionalDeliveryCode == value)
                    return;

                _isSyncOptionalDeliveryCode = value;
                RaisePropertyChanged(nameof(IsSyncOptionalDeliveryCode));
            }
        }

        public ObservableCollection<string> Groups
        {
            get { return _groups; }
            set
            {
                if (Equals(_groups, value))
                    return;

                _groups = value;
                RaisePropertyChanged(nameof(Groups));
            }
        }

        /// <summary>
        /// FreshMvvm resolves these parameters from its container; the settings are assigned before
        /// Read is called on them, and Init reads their flags afterwards.
        /// </summary>
        public ArticleDetailPageModel(ISettingsService settingsService, IClientService clientService, IUserDialogs userDialogs, IArticleService articleService, AppSettings appSettings)
        {
            _clientService = clientService;
            _userDialogs = userDialogs;
            _articleService = articleService;
            _settings = appSettings;
            _settingsService = settingsService;
            _settings.Read();
        }

        /// <summary>
        /// async void, so FreshMvvm does not wait for the group load; ViewIsAppearing synchronises
        /// through _groupsLoaded instead.
        /// </summary>
        public override async void Init(object initData)
        {
            // Both descriptions are set before the mode check, so they apply to new and edited
            // articles alike.
            Location2Description = _settings.isLocation2Description ? _settings.Location2 : "Pole własne 1";
            Location3Description = _settings.isLocation3Description ? _settings.Location3 : "Pole własne 2";

            // The is test is false for null, so a null initData takes the create branch and leaves
            // Barcode null.
            if (initData is Article)
            {
                article = initData as Article;
                base.Init(initData);

                if (article != null)
                {
                    StartSymbol = article.Symbol;
                    Symbol = article.Symbol;
                    Barcode = article.PrimaryBarcode;
                    Location = article.Location;
                    Location2 = article.Location2;
                    Location3 = article.Location3;
                    Name = article.Name;
                    // int.Parse needs numeric text; a non-numeric GroupId throws here, before the
                    // try block that completes _groupsLoaded.
                    Index = article.GroupId == null || article.GroupId.Equals(string.Empty) ? 0 : int.Parse(article.GroupId);
                    ToEdit = true;
                    CurrentPage.Title = "Edytowanie towaru";

                    // Each UPS_ flag that is off disables one named control; FindByName returns
                    // null for a name no element on the page carries.
                    if (!_settings.UPS_CanEditArticleSymbol)
                        CurrentPage.FindByName<Entry>("SymbolA").IsEnabled = false;

                    if (!_settings.UPS_CanEditArticleName)
                        CurrentPage.FindByName<Entry>("NameA").IsEnabled = false;

                    if (!_settings.UPS_CanEditArticleBarecode)
                        CurrentPage.FindByName<Entry>("BarcodeA").IsEnabled = false;

                    if (!_settings.UPS_CanAddedAnotherArticleBarecodes)
                        CurrentPage.FindByName<Entry>("OBe").IsEnabled = false;

                    if (!_settings.UPS_CanEditArticleGroup)
                        CurrentPage.FindByName<Picker>("Groups").IsEnabled = false;

                    if (!_settings.UPS_CanEditArticleLocation)
                        CurrentPage.FindByName<Entry>("LocationA").IsEnabled = false;

                    if (!_settings.UPS_CanEditArticleOwnField1)
                        CurrentPage.FindByName<Entry>("OF1").IsEnabled = false;

                    if (!_settings.UPS_CanEditArticleOwnField2)
                        CurrentPage.FindByName<Entry>("OF2").IsEnabled = false;

                    IsSyncOptionalDeliveryCode = _settings.SyncOptionalDeliveryCode;
                }
                else
                    ToEdit = false;
            }
            else
            {
                // In create mode initData is read as the scanned barcode; a non-string value
                // yields null through the as cast.
                Barcode = initData as string;
                ToEdit = false;
                // The OBl and OBe controls are hidden outright for new articles, whereas edit mode
                // only disables OBe when its flag is off.
                CurrentPage.FindByName<Label>("OBl").IsVisible = false;
                CurrentPage.FindByName<Entry>("OBe").IsVisible = false;
            }

            try
            {
                // Exact ordinal match on the proxy name; only this proxy skips the service call
                // for groups.
                if (_settings.ProxyType != "BaselinkerProxy")
                {
                    var groupList = await _articleService.GetArticlesGroups();
                    foreach (var item in groupList)
                        Groups.Add(item.Name);

                    // Returning here still runs the finally block, so the awaiter is released on
                    // this path too.
                    return;
                }

                // A single empty entry keeps Groups.Count above zero, and it matches the empty
                // group name ViewIsAppearing looks up for this proxy.
                Groups.Add("");
            }
            catch (Exception ex)
            {
                DependencyService.Get<IAudio>().PlaySound();
                CoreMethods.PopPageModel(false, true);
            }
            finally
            {
                // Runs after success, the early return and an exception alike.
                _groupsLoaded.TrySetResult(true);
            }

        }

        /// <summary>
        /// Init is async void and is not awaited, so the group list may still be loading when this
        /// runs; the picker is set only after Init has loaded it.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            // The body runs on a pool thread and is awaited, so base.ViewIsAppearing runs only
            // after the groups have loaded; picker changes are queued to the main thread.
            await Task.Run(async () =>
            {
                try
                {
                    _userDialogs.ShowLoading("Ładowanie");
                    await _groupsLoaded.Task;
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Only an edited article with a GroupId gets a preselected group; in
                            // create mode the picker is left as it is.
                            if (article?.GroupId != null)
                            {
                                if (Groups.Count > 0)
                                {
                                    string groupName = "";

                                    // For the Baselinker proxy groupName stays "", which matches
                                    // the single empty entry Init added, so IndexOf gives 0.
                                    if (_settings.ProxyType != "BaselinkerProxy")
                                    {
                                        groupName = _articleService.GetGroupName(article.GroupId);
                                    }

                                    string groupText = groupName;
                                    // IndexOf gives -1 when the name is not in the list, and a
                                    // SelectedIndex of -1 leaves the picker with no selection.
                                    int index = Groups.IndexOf(groupText);
                                    CurrentPage.FindByName<Picker>("Groups").SelectedIndex = index;
                                }
                                else
                                {
                                    // Reached when the group load failed or returned no groups;
                                    // the alert is not awaited.
                                    CoreMethods.DisplayAlert("Informacja", "Nie można pobrać nazw grup", "Ok");
                                    return;
                                }
                            }
                        });
                    }
                }
                catch (Exception l)
                {
                    _userDialogs.HideLoading();
                    DependencyService.Get<IAudio>().PlaySound();
                    CoreMethods.DisplayAlert("Błąd", l.Message, "Ok");
                }
                finally
                {
                    // Hides the loading indicator on every path, then runs the base handler from
                    // this pool thread.
                    _userDialogs.HideLoading();
                    base.ViewIsAppearing(sender, e);
                }

            });
        }

        /// <summary>
        /// Each read of the property builds a new Command; the current Symbol, including any edit,
        /// goes to ArticleImagePageModel, whose Init takes its string branch.
        /// </summary>
        public Command DownloadAndShowPicture
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        if (ToEdit)
                        {
                            await CoreMethods.PushPageModel<ArticleImagePageModel>(Symbol);
                            return;
                        }

                        await CoreMethods.DisplayAlert("Informacja", "Nie można pobrać zdjęcia dla tworzonego towaru", "Ok");
                    }
                    catch (Exception k)
                    {
                        DependencyService.Get<IAudio>().PlaySound();
                        await CoreMethods.DisplayAlert("Błąd", k.Message, "Ok");
                    }
                });
            }
        }

        /// <summary>
        /// The inner try shows an error alert, and the outer finally hides the loading indicator
        /// after that alert, after both early returns and on success.
        /// </summary>
        public Command ShowStocks
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        try
                        {
                            _userDialogs.ShowLoading("Pobieranie");
                            if (ToEdit)
                            {
                                // The permission is checked only after the loading indicator is
                                // shown, and the outer finally hides it when this path returns.
                                if (!_settings.UPS_CanSeeArticleStockFromAnotherWarehouses)
                                {
                                    await CoreMethods.DisplayAlert("Informacja", "Nie masz uprawnień do podglądu stanów magazynowych na innych magazynach", "Ok");
                                    return;
                                }
                                List<ArticleStock> stocks = new List<ArticleStock>();
                                // The stock query runs on a pool thread; a null result shows
                                // nothing, while an empty list still opens the popup.
                                await Task.Run(async () =>
                                {
                                    stocks = await _articleService.GetAllStockForArticle(Symbol);
                                });
                                if (stocks != null)
                                {
                                    StocksListPopup addPositionDialog = new StocksListPopup(stocks);
                                    addPositionDialog.OnCancelClicked += (se, val) =>
                                    {
                                        return;
                                    };
                                    await PopupNavigation.PushAsync(addPositionDialog);
                                }
                            }
                            else
                            {
                                await CoreMethods.DisplayAlert("Informacja", "Nie można pobrać stanów dla tworzonego towaru", "Ok");
                            }
                        }
                        catch (Exception l)
                        {
                            DependencyService.Get<IAudio>().PlaySound();
                            await CoreMethods.DisplayAlert("Błąd", l.Message, "Ok");
                        }
                    }
                    finally
                    {
                        _userDialogs.HideLoading();
                    }
                });
            }
        }

        /// <summary>
        /// GroupId comes from Index while GroupName comes from the picker's selected item, so both
        /// are sent to the service.
        /// </summary>
        public Command SaveSettings
        {
            get
            {
                return new Command(async () =>
                {
                    GroupId = Index.ToString();

                    // Guards the picker read; with an empty list GroupName keeps its previous
                    // value.
                    if (Groups.Count > 0)
                    {
                        if (CurrentPage.FindByName<Picker>("Groups").SelectedItem != null)
                            GroupName = CurrentPage.FindByName<Picker>("Groups").SelectedItem.ToString();
                    }
                    try
                    {
                        _userDialogs.ShowLoading("Wysyłanie");

                        // Edit also sends StartSymbol and OptionalBarcode, while create sends
                        // neither.
                        if (ToEdit)
                        {
                            await Task.Run(async () =>
                            {
                                await _articleService.EditArticle(Symbol, Name, Barcode, GroupId, StartSymbol, GroupName, Location, Location2, Location3, OptionalBarcode);
                            });
                        }
                        else
                        {
                            await Task.Run(async () =>
                            {
                                await _articleService.CreateArticle(Symbol, Name, Barcode, GroupId, GroupName, Location, Location2, Location3);
                            });
                        }

                        // The confirmation and the pop happen only when the service call completed
                        // without throwing; on an exception the form stays open with its values.
                        await CoreMethods.DisplayAlert("Informacja", "Zapisano", "Ok");
                        await CoreMethods.PopPageModel(false, true);
                    }
                    catch (Exception k)
                    {
                        DependencyService.Get<IAudio>().PlaySound();
                        await CoreMethods.DisplayAlert("Błąd", k.Message, "Ok");
                    }
                    finally
                    {
                        _userDialogs.HideLoading();
                    }

                });

            }


        }


        /// <summary>
        /// The checks run in order: edit mode, then UseMobilePrinter from the settings service,
        /// then the loaded article's primary barcode rather than the edited Barcode field.
        /// </summary>
        public Command PrintSettings
        {

            get
            {
                return new Command(async () =>
                {
                    if (!ToEdit)
                    {
                        await CoreMethods.DisplayAlert("Informacja", "Towar nie jest jescze dodany do brazy. Nie można go wydrukować.", "ok");
                        return;
                    } else

                    if (!_settingsService.Get().UseMobilePrinter)
                    {
                        await CoreMethods.DisplayAlert("Informacja", "Nie wybrano drukarki", "ok");
                        return;
                    }
                    else if (string.IsNullOrEmpty(article.PrimaryBarcode))
                    {
                        await CoreMethods.DisplayAlert("Informacja", "Artykuł nie posiada podstwowego kodu kreskowego", "ok");
                        return;
                    }
                    // The label copy takes Symbol, PrimaryBarcode, Name and Location from the
                    // article as loaded, so unsaved form edits are not printed.
                    Article newArticle = new Article() { Symbol = article.Symbol, PrimaryBarcode = article.PrimaryBarcode, Name = article.Name, Location = article.Location };
                    _userDialogs.ShowLoading("Przygotowanie wydruku...");
                    try
                    {
                        await Task.Run(async () =>
                        {
                            await _articleService.PrintLabel(newArticle);
                        });
                        return;
                    }
                    catch (Exception r)
                    {
                        // The error sound and alert are queued to the main thread and not awaited,
                        // so the finally block can hide the loading indicator before the alert
                        // appears.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            DependencyService.Get<IAudio>().PlaySound();
                            await CoreMethods.DisplayAlert("Błąd", r.Message, "ok");
                            return;
                        });
                        return;
                    }
                    finally
                    {
                        _userDialogs.HideLoading();
                    }
                });

            }
        }
    }
}
