/*
 * Backs a synchronization settings page where the user picks a warehouse, a branch and document
 * flags, saved into the AppSettings passed in at navigation. Init reloads the settings and the
 * warehouse and branch name lists, then maps the saved names to picker indexes. ViewIsAppearing
 * then queries the client service on a worker thread for flag support and the proxy type, fills
 * the flag lists, and sets the named pickers and switches on the main thread. SaveSettings turns
 * the selected indexes back into names and flags, saves, and closes the page. Service failures
 * while loading all end the same way: a sound, an alert, and a pop of this page.
 */
using Acr.UserDialogs;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.Helpers;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FreshMvvm;
using System.Net;

using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MobileAppMvvm.Interfaces;
using System.ServiceModel;
using CommonM.Models;

namespace MobileAppMvvm.PageModels
{
    public class SynchronizationSettingsPageModel : FreshBasePageModel
    {
        /// <summary>
        /// The shared settings object from the init data; Init reads it and SaveSettings writes it
        /// back with Save.
        /// </summary>
        private AppSettings _appSettings;
        /// <summary>
        /// Position in MagList of the chosen warehouse; Init derives it from Settings.MagName and
        /// SaveSettings turns it back into a name, both clamping -1 to 0.
        /// </summary>
        private int _selectedIndex;
        /// <summary>
        /// Position in BranchList of the chosen branch, handled the same way as SelectedIndex.
        /// </summary>
        private int _selectedIndexBranch;
        private readonly IClientService _clientService;
        private readonly IUserDialogs _userDialogs;

        public AppSettings Settings
        {
            get
            {
                return _appSettings;
            }
            set
            {
                if (object.Equals(_appSettings, value))
                    return;
                _appSettings = value;
                RaisePropertyChanged("Settings");
            }
        }

        /// <summary>
        /// Flag names for DownloadFlagPicker; SaveSettings reads the download flag's Id as a
        /// position in this list.
        /// </summary>
        private ObservableCollection<string> _flagList = new ObservableCollection<string>();
        /// <summary>
        /// Flag names shared by the FC and NC pickers, filled only when the mobile flags check
        /// passes.
        /// </summary>
        private ObservableCollection<string> _flagListToSend = new ObservableCollection<string>();
        /// <summary>
        /// Warehouse names indexed by SelectedIndex; stays empty if the fetch in Init fails.
        /// </summary>
        private List<string> _magList = new List<string>();
        /// <summary>
        /// Branch names indexed by SelectedIndexBranch; stays empty if the fetch in Init fails.
        /// </summary>
        private List<string> _branchList = new List<string>();

        public ObservableCollection<string> FlagList
        {
            get
            {
                return _flagList;
            }
            set
            {
                // List and ObservableCollection compare by reference here, so assigning any new
                // instance raises the notification even if its contents are equal.
                if (object.Equals(_flagList, value))
                    return;
                _flagList = value;
                RaisePropertyChanged("FlagList");
            }
        }

        public ObservableCollection<string> FlagListToSend
        {
            get
            {
                return _flagListToSend;
            }
            set
            {
                if (object.Equals(_flagListToSend, value))
                    return;
                _flagListToSend = value;
                RaisePropertyChanged("FlagListToSend");
            }
        }
        public List<string> MagList
        {
            get
            {
                return _magList;
            }
            set
            {
                if (object.Equals(_magList, value))
                    return;
                _magList = value;
                RaisePropertyChanged("MagList");
            }
        }
        public List<string> BranchList
        {
            get
            {
                return _branchList;
            }
            set
            {
                if (object.Equals(_branchList, value))
                    return;
                _branchList = value;
                RaisePropertyChanged("BranchList");
            }
        }


        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (_selectedIndex == value)
                    return;

                _selectedIndex = value;
                RaisePropertyChanged("SelectedIndex");
            }
        }
        public int SelectedIndexBranch
        {
            get
            {
                return _selectedIndexBranch;
            }
            set
            {
                if (_selectedIndexBranch == value)
                    return;

                _selectedIndexBranch = value;
                RaisePropertyChanged("SelectedIndexBranch");
            }
        }

        /// <summary>
        /// True when the service reports flag support; gates both the flag loading in
        /// ViewIsAppearing and the download flag resolution in SaveSettings.
        /// </summary>
        private bool _availability;
        public bool Availability
        {
            get
            {
                return _availability;
            }
            set
            {
                if (_availability == value)
                    return;

                _availability = value;
                RaisePropertyChanged("Availability");
            }
        }
        
        /// <summary>
        /// Result of the mobile flags check. It is only refreshed while Availability is true, so
        /// otherwise it keeps its last value, which is false on first appearance.
        /// </summary>
        private bool _availability2;
        public bool Availability2
        {
            get
            {
                return _availability2;
            }
            set
            {
                if (_availability2 == value)
                    return;

                _availability2 = value;
                RaisePropertyChanged("Availability2");
            }
        }

        /// <summary>
        /// Set from the proxy type: true only for BaselinkerProxy, and always the opposite of
        /// isVisibleOptionalDeliveryCodeBaselinker.
        /// </summary>
        private bool _isVisibleFieldFromBaselinker;
        public bool isVisibleFieldFromBaselinker
        {
            get
            {
                return _isVisibleFieldFromBaselinker;
            }
            set
            {
                if (_isVisibleFieldFromBaselinker == value)
                    return;

                _isVisibleFieldFromBaselinker = value;
                RaisePropertyChanged("isVisibleFieldFromBaselinker");
            }
        }

        private bool _isVisibleOptionalDeliveryCodeBaselinker;
        public bool isVisibleOptionalDeliveryCodeBaselinker
        {
            get
            {
                return _isVisibleOptionalDeliveryCodeBaselinker;
            }
            set
            {
                if (_isVisibleOptionalDeliveryCodeBaselinker == value)
                    return;

                _isVisibleOptionalDeliveryCodeBaselinker = value;
                RaisePropertyChanged("isVisibleOptionalDeliveryCodeBaselinker");
            }
        }

        /// <summary>
        /// True only when the proxy type is NexoProxy.
        /// </summary>
        private bool _isEnableChanegeBranch;
        public bool isEnableChanegeBranch
        {
            get
            {
                return _isEnableChanegeBranch;
            }
            set
            {
                if (_isEnableChanegeBranch == value)
                    return;

                _isEnableChanegeBranch = value;
                RaisePropertyChanged("isEnableChanegeBranch");
            }
        }

        /// <summary>
        /// Keeps the two services used by the list loaders and ViewIsAppearing; they are not
        /// null-checked here.
        /// </summary>
        public SynchronizationSettingsPageModel(IClientService clientService, IUserDialogs userDialogs)
        {
            _clientService = clientService;
            _userDialogs = userDialogs;
        }

        /// <summary>
        /// Expects initData to be an AppSettings, since the as-cast gives null for anything else
        /// and Read then throws. The two loaders run before the lookups because IndexOf searches
        /// the freshly loaded lists, and base.Init runs last, after the selection is set.
        /// </summary>
        public override void Init(object initData)
        {
            Settings = initData as AppSettings;
            Settings.Read();
            GetWarehousesName();
            GetBranchesName();

            // An empty saved name selects the first entry. Otherwise IndexOf finds the name:
            // MagList ["A","B"] with MagName "B" gives 1, and a name no longer in the list gives
            // -1, which the next check turns into 0.
            if (Settings.MagName == "")
            {
                SelectedIndex = 0;
            }
            else
            {
                SelectedIndex = MagList.IndexOf(Settings.MagName);
            }
            if (SelectedIndex < 0)
            {
                SelectedIndex = 0;
            }
            // Same mapping for the branch: a saved branch missing from BranchList yields -1 and
            // then 0.
            if (Settings.BranchName == "")
            {
                SelectedIndexBranch = 0;
            }
            else
            {
                SelectedIndexBranch = BranchList.IndexOf(Settings.BranchName);
            }
            if (SelectedIndexBranch < 0)
            {
                SelectedIndexBranch = 0;
            }
            base.Init(initData);
        }

        /// <summary>
        /// Runs on every appearance, not once. The loading overlay stays up while the service calls
        /// run inside Task.Run, and exceptions thrown there surface at the await and reach the
        /// catch blocks below.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            _userDialogs.ShowLoading("Wczytywanie");
            try
            {
                await Task.Run(() =>
                {
                    Availability = _clientService.CheckFlagsAvailability();
                    // With flag support, the flag list is reloaded and the saved flag is matched
                    // by name. Without it, every document synchronization option is switched off
                    // and saved.
                    if (Availability)
                    {
                        GetFlags();
                        Flag savedFlag = Settings.DownloadDocumentWithFlag;

                        // Picker changes are posted because Xamarin.Forms views must be changed on
                        // the main thread. This code runs after the await, so its errors are not
                        // caught by the handlers below.
                        Device.BeginInvokeOnMainThread(() => {
                            // FindByName needs the page to declare DownloadFlagPicker. A saved
                            // name missing from the fresh list selects the first entry.
                            if (FlagList.Contains(savedFlag.Name))
                            {
                                int selectIndex = FlagList.IndexOf(savedFlag.Name);
                                CurrentPage.FindByName<Picker>("DownloadFlagPicker").SelectedIndex = selectIndex;
                            }
                            else
                            {
                                CurrentPage.FindByName<Picker>("DownloadFlagPicker").SelectedIndex = 0;
                            }
                        });

                        // Checked only after the general flag check has passed.
                        Availability2 = _clientService.CheckFlagsForMobileAvailability();
                        if (Availability2)
                        {
                            GetFlagsForSendDocument();

                            // FC and NC both pick from FlagListToSend and are matched by name like
                            // the download flag, falling back to index 0.
                            Flag fcFlag = Settings.DownloadDocumentFC;
                            Flag ncFlag = Settings.DownloadDocumentNC;

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                if (FlagListToSend.Contains(fcFlag.Name))
                                {
                                    int selectIndex = FlagListToSend.IndexOf(fcFlag.Name);
                                    CurrentPage.FindByName<Picker>("FCDownloadFlagPicker").SelectedIndex = selectIndex;
                                }
                                else
                                {
                                    CurrentPage.FindByName<Picker>("FCDownloadFlagPicker").SelectedIndex = 0;
                                }

                                if (FlagListToSend.Contains(ncFlag.Name))
                                {
                                    int selectIndex = FlagListToSend.IndexOf(ncFlag.Name);
                                    CurrentPage.FindByName<Picker>("NCDownloadFlagPicker").SelectedIndex = selectIndex;
                                }
                                else
                                {
                                    CurrentPage.FindByName<Picker>("NCDownloadFlagPicker").SelectedIndex = 0;
                                }
                            });
                        }
                    }
                    else
                    {
                        // All seven synchronization options are turned off and saved together. The
                        // matching switches and the flag picker are then reset on the main thread,
                        // so the page shows what is stored.
                        Settings.SynchronizePZ_K = false;
                        Settings.SynchronizeWZ_K = false;
                        Settings.SynchronizeFS_K = false;
                        Settings.SynchronizePA_K = false;
                        Settings.SynchronizeFZ_K = false;
                        Settings.SynchronizeMW_K = false;
                        Settings.SynchronizeRW_K = false;
                        Settings.Save();

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Each name must exist as a named element in the page, or FindByName
                            // gives null and setting IsToggled throws.
                            CurrentPage.FindByName<Switch>("PZSwitch").IsToggled = false;
                            CurrentPage.FindByName<Switch>("WZSwitch").IsToggled = false;
                            CurrentPage.FindByName<Switch>("FSSwitch").IsToggled = false;
                            CurrentPage.FindByName<Switch>("PASwitch").IsToggled = false;
                            CurrentPage.FindByName<Switch>("FZSwitch").IsToggled = false;
                            CurrentPage.FindByName<Switch>("MMSwitch").IsToggled = false;
                            CurrentPage.FindByName<Switch>("RWSwitch").IsToggled = false;
                            CurrentPage.FindByName<Picker>("DownloadFlagPicker").SelectedIndex = 0;
                        });
                    }

                    // Read on every appearance, whatever the flag checks returned. It decides
                    // which Baselinker fields show and whether the branch can be changed.
                    string currentProxyType = _clientService.GetProxyType();
                    if(currentProxyType == "BaselinkerProxy")
                    {
                        isVisibleFieldFromBaselinker = true;
                        isVisibleOptionalDeliveryCodeBaselinker = false;
                    }
                    else
                    {
                        isVisibleFieldFromBaselinker = false;
                        isVisibleOptionalDeliveryCodeBaselinker = true;
                    }

                    if (currentProxyType == "NexoProxy")
                    {
                        isEnableChanegeBranch = true;
                    }
                    else
                    {
                        isEnableChanegeBranch = false;
                    }
                });
            }
            catch (TimeoutException)
            {
                // Each handler posts its sound, alert and page pop (non-modal, animated) to the
                // main thread and does not rethrow. Timeouts and WebException share the same
                // message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (EndpointNotFoundException)
            {
                // Gets its own "cannot connect to the server" warning. It must stay before the
                // catch-all Exception handler to be reached.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }
            catch (Exception ex)
            {
                // Any other failure shows the exception's own message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }
            finally
            {
                // Runs whether the calls succeeded or a handler ran, and does not wait for a
                // posted alert.
                _userDialogs.HideLoading();
            }

            // Called after the overlay is hidden and after any error alert has been posted.
            base.ViewIsAppearing(sender, e);
        }


        /// <summary>
        /// A new Command is built on each read of this property. Flag Ids are used as list
        /// positions: a negative Id falls back to entry 0, otherwise the name is taken at that
        /// position. For example, FlagList ["X","Y","Z"] with Id 2 stores Name "Z". The list must
        /// hold that position, since an empty list or an Id past the end makes the indexer throw.
        /// </summary>
        public Command SaveSettings
        {
            get
            {
                return new Command(async () =>
                {
                    if (Availability)
                    {
                        if (Settings.DownloadDocumentWithFlag.Id < 0)
                        {
                            Settings.DownloadDocumentWithFlag = new Flag { Id = 0, Name = FlagList[0] };
                        }
                        else
                        {
                            Settings.DownloadDocumentWithFlag = new Flag { Id = Settings.DownloadDocumentWithFlag.Id, Name = FlagList[Settings.DownloadDocumentWithFlag.Id] };
                        }
                    }

                    // FC and NC are resolved only when the mobile flags check passed; otherwise
                    // their stored flags stay as they are.
                    if(Availability2)
                    {
                        if(Settings.DownloadDocumentFC.Id < 0)
                        {
                            Settings.DownloadDocumentFC = new Flag { Id = 0, Name = FlagListToSend[0] };
                        }
                        else
                        {
                            Settings.DownloadDocumentFC = new Flag { Id = Settings.DownloadDocumentFC.Id, Name = FlagListToSend[Settings.DownloadDocumentFC.Id] };
                        }

                        if (Settings.DownloadDocumentNC.Id < 0)
                        {
                            Settings.DownloadDocumentNC = new Flag { Id = 0, Name = FlagListToSend[0] };
                        }
                        else
                        {
                            Settings.DownloadDocumentNC = new Flag { Id = Settings.DownloadDocumentNC.Id, Name = FlagListToSend[Settings.DownloadDocumentNC.Id] };
                        }
                    }
                    // Negative selections fall back to the first warehouse and branch. MagList and
                    // BranchList must not be empty, or the indexer throws.
                    if (SelectedIndex < 0)
                    {
                        SelectedIndex = 0;
                    }
                    Settings.MagName = MagList[SelectedIndex];

                    if (SelectedIndexBranch < 0)
                    {
                        SelectedIndexBranch = 0;
                    }
                    Settings.BranchName = BranchList[SelectedIndexBranch];
                    // Saves only after every name is resolved, then confirms and pops this page.
                    Settings.Save();
                    await CoreMethods.DisplayAlert("Informacja", "Zapisano", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });

            }
        }

        /// <summary>
        /// Replaces FlagList with a new collection instead of refilling the old one, so the setter
        /// raises FlagList and bindings get the new list.
        /// </summary>
        private void GetFlags()
        {
            FlagList = new ObservableCollection<string>(_clientService.GetFlagNames());
        }

        /// <summary>
        /// Replaces FlagListToSend in the same way, for the FC and NC pickers.
        /// </summary>
        private void GetFlagsForSendDocument()
        {
            FlagListToSend = new ObservableCollection<string>(_clientService.GetFlagsForSendDocument());
        }

        /// <summary>
        /// Fetches warehouse names on the caller's thread. On failure MagList keeps its earlier
        /// value, and the alert and page pop are posted to the main thread instead of rethrowing,
        /// so Init goes on with the old list.
        /// </summary>
        public void GetWarehousesName()
        {
            try
            {
                MagList = _clientService.GetWarehousesName();

            }
            catch (TimeoutException)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }
        }

        /// <summary>
        /// Same pattern as GetWarehousesName, for BranchList.
        /// </summary>
        public void GetBranchesName()
        {
            try
            {
                BranchList = _clientService.GetBranchesName();
                
            }
            catch (TimeoutException)
            {
                Device.BeginInvokeOnMainThread(async () => {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }

            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                    await this.CoreMethods.PopPageModel(false, true);
                });
            }
        }
    }
}
