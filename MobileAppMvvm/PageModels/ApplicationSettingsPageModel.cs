/*
 * A FreshMvvm page model for application settings, working on an AppSettings object passed to
 * Init. Init reads the settings and turns the two sort enums into picker indexes. It fills
 * MobilePrinters either from the adapter's bonded Bluetooth devices or, when Bluetooth is off or
 * absent, from the saved printer alone. SaveSettings writes the selections back into the same
 * object, saves it and pops the page. ViewIsAppearing asks the client service for its proxy type
 * to set isEnableForNexo, and on any failure plays a sound, shows an alert and pops the page.
 */
using Android.Bluetooth;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    /// <summary>
    /// Both picker lists are built in the constructor, so they exist before Init maps the saved
    /// enum values to indexes in them.
    /// </summary>
    public class ApplicationSettingsPageModel : FreshBasePageModel
    {
        /// <summary>
        /// This is the same object that Init receives, and the commands change it directly, so
        /// edits show up in it before Save is called.
        /// </summary>
        private AppSettings _settings;
        private int _selectedIndex;
        private int _selectedDocItemIndex;
        private List<string> _sortingProperties;
        private List<string> _sortingDocItemsProperties;
        private bool _useMobilePrinter;
        private MobilePrinter _selectedPrinter;
        private readonly IClientService _clientService;

        public AppSettings Settings
        {
            get => _settings;
            set
            {
                if (Equals(_settings, value))
                    return;

                _settings = value;
                // DeleteSelectedPrinter is an expression-bodied property that builds a new Command
                // on every get, so raising its name makes bindings fetch a fresh instance tied to
                // the new Settings.
                RaisePropertyChanged(nameof(DeleteSelectedPrinter));
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// This is a position in SortingProperties, cast straight to SortArticles on save. That
        /// only round-trips if the enum's values are 0, 1, 2 and so on in declaration order; for
        /// example, index 1 becomes the value 1.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                if (_selectedIndex == value)
                    return;

                _selectedIndex = value;
                RaisePropertyChanged();
            }
        }

        public int SelectedDocItemIndex
        {
            get => _selectedDocItemIndex;
            set
            {
                if (_selectedDocItemIndex == value)
                    return;

                _selectedDocItemIndex = value;
                RaisePropertyChanged();
            }
        }

        public List<string> SortingProperties
        {
            get => _sortingProperties;
            set
            {
                if (Equals(_sortingProperties, value))
                    return;

                _sortingProperties = value;
                RaisePropertyChanged();
            }
        }

        public List<string> SortingDocItemsProperties
        {
            get => _sortingDocItemsProperties;
            set
            {
                if (Equals(_sortingDocItemsProperties, value))
                    return;

                _sortingDocItemsProperties = value;
                RaisePropertyChanged();
            }
        }

        public bool UseMobilePrinter
        {
            get => _useMobilePrinter;
            set
            {
                if (_useMobilePrinter == value)
                    return;

                _useMobilePrinter = value;
                RaisePropertyChanged();
            }
        }

        public MobilePrinter SelectedPrinter
        {
            get => _selectedPrinter;
            set
            {
                if (Equals(_selectedPrinter, value))
                    return;

                _selectedPrinter = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<MobilePrinter> _mobilePrinters = new ObservableCollection<MobilePrinter>();
        public ObservableCollection<MobilePrinter> MobilePrinters
        {
            get => _mobilePrinters;
            set
            {
                if (Equals(_mobilePrinters, value))
                    return;

                _mobilePrinters = value;
                RaisePropertyChanged();
            }
        }

        private bool _isEnableForNexo;
        public bool isEnableForNexo
        {
            get => _isEnableForNexo;
            set
            {
                if (_isEnableForNexo == value)
                    return;

                _isEnableForNexo = value;
                RaisePropertyChanged();
            }
        }

        public ApplicationSettingsPageModel(IClientService clientService)
        {
            // Enum.GetValues returns the members sorted by value, so list position lines up with
            // the enum value that SelectedIndex is cast to.
            SortingProperties = Enum.GetValues(typeof(SortArticles)).Cast<SortArticles>().Select(x => x.GetDescription()).ToList();
            _clientService = clientService;

            SortingDocItemsProperties = Enum.GetValues(typeof(SortDocItems)).Cast<SortDocItems>().Select(x => x.GetDescription()).ToList();
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // The `as` cast gives null for any other type of initData. Read is called on it before
            // the null check below.
            Settings = initData as AppSettings;
            Settings.Read();

            if (Settings != null)
            {
                SelectedIndex = (int)Settings.SortArticlesBy;
                SelectedDocItemIndex = (int)Settings.SortDocItemsBy;

                // With no usable adapter, the list holds only the saved printer, built from the
                // stored name and MAC, so the picker can still show it. Returning here skips the
                // paired-device lookup.
                if (BluetoothAdapter.DefaultAdapter == null || !BluetoothAdapter.DefaultAdapter.IsEnabled)
                {
                    UseMobilePrinter = false;

                    if (!String.IsNullOrEmpty(Settings.MobilePrinterMacAddress) && !String.IsNullOrEmpty(Settings.MobilePrinterName))
                    {
                        SelectedPrinter = new MobilePrinter
                        {
                            Name = Settings.MobilePrinterName,
                            MacAddress = Settings.MobilePrinterMacAddress
                        };

                        MobilePrinters.Add(SelectedPrinter);
                    }

                    return;
                }

                try
                {
                    GetPairedDevices();
                }
                catch (Exception e)
                {
                    // The alert is not awaited because Init is synchronous, so execution goes on
                    // straight to restoring the toggle and the selection.
                    CoreMethods.DisplayAlert("Informacja", e.Message, "ok");
                }

                UseMobilePrinter = Settings.UseMobilePrinter;
                // The selection is matched by MAC address. It stays null when the saved printer is
                // no longer bonded or the list is empty.
                SelectedPrinter = MobilePrinters.FirstOrDefault(x => x.MacAddress.Equals(Settings.MobilePrinterMacAddress));
            }
        }

        public Command SaveSettings => new Command(async () =>
        {
            // The page's UseMobilePrinter toggle is not read here. The saved flag becomes true
            // whenever a printer is selected.
            if (SelectedPrinter != null)
            {
                Settings.MobilePrinterName = SelectedPrinter.Name;
                Settings.MobilePrinterMacAddress = SelectedPrinter.MacAddress;
                Settings.UseMobilePrinter = true;
            }
            else
            {
                Settings.MobilePrinterMacAddress = String.Empty;
                Settings.MobilePrinterName = String.Empty;
            }

            // This clears the flag after the else branch, and also when a selected printer has an
            // empty name and an empty MAC, which overrides the true set above.
            if (String.IsNullOrEmpty(Settings.MobilePrinterMacAddress) && String.IsNullOrEmpty(Settings.MobilePrinterName))
            {
                Settings.UseMobilePrinter = false;
            }

            // These are the reverse of the casts in Init, so each index is stored as the enum
            // value at that list position.
            Settings.SortArticlesBy = (SortArticles)SelectedIndex;
            Settings.SortDocItemsBy = (SortDocItems)SelectedDocItemIndex;
            Settings.Save();
            await CoreMethods.DisplayAlert("Informacja", "Zapisano", "Ok");
            await CoreMethods.PopPageModel(false, true);
        });

        /// <summary>
        /// Only switching the toggle on does anything. Switching it off leaves the list, the
        /// selection and Settings unchanged.
        /// </summary>
        public Command<bool> MobileToggled => new Command<bool>(async toggled =>
        {
            if (!toggled)
                return;

            try
            {
                GetPairedDevices();
            }
            catch (Exception e)
            {
                // A missing nearby-devices permission is spotted only by the Android permission
                // name appearing in the exception message.
                if (e.Message.Contains("android.permission.BLUETOOTH_CONNECT"))
                {
                    await CoreMethods.DisplayAlert("Informacja", "Nie masz uprawnień do łączenia się z urządzeniami w pobliżu. Włącz je i spróbuj ponownie.", "ok");
                }
                else
                {
                    await CoreMethods.DisplayAlert("Informacja", e.Message, "ok");
                }
            }
        });

        /// <summary>
        /// This clears the selection and the stored fields on the shared Settings object right
        /// away. Save is only called by SaveSettings.
        /// </summary>
        public Command DeleteSelectedPrinter => new Command(() =>
        {
            SelectedPrinter = null;
            Settings.MobilePrinterMacAddress = String.Empty;
            Settings.MobilePrinterName = String.Empty;
        });

        /// <summary>
        /// The adapter checks are repeated because MobileToggled calls this directly. Their alerts
        /// are not awaited, and each turns the toggle off.
        /// </summary>
        private void GetPairedDevices()
        {
            if (BluetoothAdapter.DefaultAdapter == null)
            {
                UseMobilePrinter = false;
                CoreMethods.DisplayAlert("Informacja", "Adapter bluetooth jest niedostępny", "ok");
                return;
            }

            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                UseMobilePrinter = false;
                CoreMethods.DisplayAlert("Informacja", "Proszę włączyć bluetooth", "ok");
                return;
            }

            // The selection and the list are cleared before refilling, so a caller that wants a
            // printer selected, like Init, has to select it again afterwards.
            SelectedPrinter = null;
            MobilePrinters.Clear();

            // Every bonded device is listed, with no filtering by device type.
            foreach (var pairedDevice in BluetoothAdapter.DefaultAdapter.BondedDevices)
            {
                MobilePrinters.Add(new MobilePrinter
                {
                    Name = pairedDevice.Name,
                    MacAddress = pairedDevice.Address
                });
            }
        }

        /// <summary>
        /// This is async void, so exceptions thrown after the first await can't reach the caller.
        /// Each one is handled in the catch blocks below.
        /// </summary>
        protected async override void ViewIsAppearing(object sender, EventArgs e)
        {
            try
            {
                // The service call runs on a worker thread so the UI does not freeze; the
                // isEnableForNexo change is raised back on the main thread.
                var res = await Task.Run(() => _clientService.GetProxyType());
                // Two proxy type names turn the flag off. Any other result, including null, falls
                // to the default case and turns it on.
                switch (res)
                {
                    case "NexoProxy":
                    case "BaselinkerProxy":
                        isEnableForNexo = false;
                        break;
                    default:
                        isEnableForNexo = true;
                        break;
                }
            }
            catch (TimeoutException)
            {
                // Each failure path is posted to the main thread, then plays a sound, awaits the
                // alert and pops the page, so the settings page closes when the service can't be
                // reached.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await CoreMethods.PopPageModel(false, true);
                });
            }

            catch (System.Net.WebException)
            {
                // A WebException gets the same timeout message as TimeoutException.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await CoreMethods.PopPageModel(false, true);
                });
            }
            catch (System.ServiceModel.EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                    await CoreMethods.PopPageModel(false, true);
                });
            }
            catch (Exception ex)
            {
                // Anything not caught above shows the exception message under an error title.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                    await CoreMethods.PopPageModel(false, true);
                });
            }

            // The base method runs only after the service call and any error handling have
            // finished, including when the page is being popped.
            base.ViewIsAppearing(sender, e);
        }
    }
}
