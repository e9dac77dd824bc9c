/*
 * Runs the synchronization screen. Three commands each replace a local store (articles,
 * contractors, orders) with data fetched through IClientService, with the work done on a
 * background task. Init fills the "last synchronization" labels from AppSettings and, when no
 * MagName is stored, fetches the warehouse list and saves its first entry. Each failure is mapped
 * by exception type to a sound and an alert; timeouts and WebException share one message. The
 * context fields are replaced with new instances after their databases are deleted, so later
 * commands work against the fresh contexts.
 */
using Acr.UserDialogs;
using FreshMvvm;
using MobileAppMvvm.DAL;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.PageModels
{
    public class SynchronizationPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Loaded once from ISettingsService; Read reloads it, which the commands do before showing
        /// a new timestamp.
        /// </summary>
        private readonly AppSettings _appSettings;
        private readonly IClientService _clientService;
        private readonly IUserDialogs _userDialogs;
        /// <summary>
        /// The context fields are not readonly because the commands replace them with new instances
        /// after DeleteBd.
        /// </summary>
        private OrdersContext _ordersContext;
        private ContractorsContext _contractorsContext;
        private ArticlesContext _articlesContext;
        private DocumentsContext _documentsContext;
        /// <summary>
        /// Starts true. Each sync command turns it off before its work and flips it back in
        /// finally, and returns at once while it is false, so repeated taps cannot start
        /// overlapping runs.
        /// </summary>
        private bool _isButtonEnabled = true;
        private string _articlesButtonDescription;
        private string _contractorBtnDescription;
        private string _ordersBtnDescription;
        /// <summary>
        /// Starts as an empty list, not null, so the count check in Init sees zero when the
        /// warehouse fetch fails and leaves MagList unchanged.
        /// </summary>
        private List<string> _magList = new List<string>();

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            set
            {
                // Only a real change raises PropertyChanged, so the flips in the commands each
                // notify the binding.
                if (_isButtonEnabled == value) return;
                _isButtonEnabled = value;
                RaisePropertyChanged(nameof(IsButtonEnabled));
            }
        }

        public string ArticlesButtonDescription
        {
            get => _articlesButtonDescription;
            set
            {
                // Ordinal comparison; setting the same text again raises no notification.
                if (string.Equals(_articlesButtonDescription, value, StringComparison.Ordinal)) return;
                _articlesButtonDescription = value;
                RaisePropertyChanged(nameof(ArticlesButtonDescription));
            }
        }

        public string ContractorBtnDescription
        {
            get => _contractorBtnDescription;
            set
            {
                if (string.Equals(_contractorBtnDescription, value, StringComparison.Ordinal)) return;
                _contractorBtnDescription = value;
                RaisePropertyChanged(nameof(ContractorBtnDescription));
            }
        }

        public string OrdersBtnDescription
        {
            get => _ordersBtnDescription;
            set
            {
                if (string.Equals(_ordersBtnDescription, value, StringComparison.Ordinal)) return;
                _ordersBtnDescription = value;
                RaisePropertyChanged(nameof(OrdersBtnDescription));
            }
        }

        public List<string> MagList
        {
            get => _magList;
            set
            {
                // Reference equality: changing the list in place raises nothing, so a new list
                // must be assigned for the UI to update.
                if (Equals(_magList, value)) return;
                _magList = value;
                RaisePropertyChanged(nameof(MagList));
            }
        }

        /// <summary>
        /// The injected settings are read here so Init already has the stored timestamps and
        /// MagName.
        /// </summary>
        public SynchronizationPageModel(IClientService clientService, IUserDialogs userDialogs,
            ISettingsService settingsService, OrdersContext ordersContext, ArticlesContext articlesContext, 
            ContractorsContext contractorsContext, DocumentsContext documentsContext)
        {
            _appSettings = settingsService.Get();
            _appSettings.Read();
            _clientService = clientService;
            _userDialogs = userDialogs;
            _ordersContext = ordersContext;
            _articlesContext = articlesContext;
            _contractorsContext = contractorsContext;
            _documentsContext = documentsContext;
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // DateTime.MinValue means that kind of data was never synchronized and gives an empty
            // label. Any other value is appended after "Ostatnia synchronizacja: " in the current
            // culture's format. The next two lines apply the same rule to contractors and orders.
            ArticlesButtonDescription = _appSettings.LastSynchronizationArticles != DateTime.MinValue ? "Ostatnia synchronizacja: " + _appSettings.LastSynchronizationArticles.ToString() : string.Empty;
            ContractorBtnDescription = _appSettings.LastSynchronizationContractors != DateTime.MinValue ? "Ostatnia synchronizacja: " + _appSettings.LastSynchronizationContractors.ToString() : string.Empty;
            OrdersBtnDescription = _appSettings.LastSynchronizationOrders != DateTime.MinValue ? "Ostatnia synchronizacja: " + _appSettings.LastSynchronizationOrders.ToString() : string.Empty;
            // Runs only when no warehouse name is stored. GetWarehousesName is a synchronous call
            // on the calling thread, and on failure it leaves MagList as it was.
            if (_appSettings.MagName == null || _appSettings.MagName.Equals(""))
            {
                GetWarehousesName();
                if (MagList != null && MagList.Count > 0)
                {
                    // Example: a result of ["A", "B"] stores "A" and saves it, so later Init calls
                    // skip the fetch. A null or empty result saves nothing.
                    _appSettings.MagName = MagList[0];
                    _appSettings.Save();
                }
            }
        }

        /// <summary>
        /// Replaces the local articles database with a fresh download for the stored warehouse.
        /// </summary>
        public Command ArticlesClicked => new Command(async () =>
        {
            if (!IsButtonEnabled) return;
            try
            {
                // The loader is shown before the flag flips; finally undoes both on every caught
                // outcome.
                _userDialogs.ShowLoading("Synchronizacja");
                IsButtonEnabled = !IsButtonEnabled;
                // Database and network work run on the thread pool so the UI stays responsive;
                // exceptions thrown inside reach the catch blocks below through the await.
                await Task.Run(async () =>
                {


                    // The old database is deleted first, then a new context is created so the
                    // field no longer points at the deleted store. If the download then fails,
                    // local articles stay empty until a later run succeeds.
                    _articlesContext.DeleteBd();
                    _articlesContext = new ArticlesContext();
                    // Uses MagName and SyncOptionalDeliveryCode from settings, so the warehouse
                    // chosen in Init decides which articles are fetched.
                    await _clientService.GetArticlesDb(_appSettings.MagName, _appSettings.SyncOptionalDeliveryCode);
                });
                await CoreMethods.DisplayAlert("Informacja", "Synchronizacja zakończona", "Ok");
                // Read refreshes the settings so the label shows the timestamp stored after the
                // run, not the value loaded before it.
                _appSettings.Read();
                ArticlesButtonDescription = "Ostatnia synchronizacja: " + _appSettings.LastSynchronizationArticles.ToString();
            }
            catch (TimeoutException)
            {
                // Alerts are posted to the main thread and not awaited, so finally re-enables the
                // button and hides the loader before the alert appears.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");

                });
            }
            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                });
            }
            catch (EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                });
            }
            finally
            {
                // On the normal path this restores true, since the guard above only lets the body
                // run while the flag is true.
                IsButtonEnabled = !IsButtonEnabled;
                _userDialogs.HideLoading();
            }
        });

        /// <summary>
        /// Same flow as ArticlesClicked for the contractors database; the download takes no
        /// warehouse argument.
        /// </summary>
        public Command ContractorsClicked => new Command(async () =>

        {
            if (!IsButtonEnabled) return;
            try
            {
                _userDialogs.ShowLoading("Synchronizacja");
                IsButtonEnabled = !IsButtonEnabled;

                await Task.Run(async () =>
                {
                    // Deleted before the download, so a failed run leaves no local contractors
                    // until a later success.
                    _contractorsContext.DeleteBd();
                    _contractorsContext = new ContractorsContext();

                    await _clientService.GetContractorsDb();
                });

                await CoreMethods.DisplayAlert("Informacja", "Synchronizacja zakończona","Ok");
                _appSettings.Read();
                ContractorBtnDescription = "Ostatnia synchronizacja: "+ _appSettings.LastSynchronizationContractors.ToString();
            }
            catch (TimeoutException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                });   
            }
            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {    
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                });
            }
            catch (EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                });
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                });
            }
            finally
            {
                IsButtonEnabled = !IsButtonEnabled;
                _userDialogs.HideLoading();
            }
        });

        public Command OrdersClicked => new Command(async () =>
        {
            if (!IsButtonEnabled)
                return;
            // If every document-type flag in settings is off, the user is told and nothing runs.
            // The check comes before the loader and the flag change, so nothing needs undoing.
            if (!_appSettings.SynchronizeZD && !_appSettings.SynchronizeZK && !_appSettings.SynchronizeWZ_K && !_appSettings.SynchronizePZ_K && !_appSettings.SynchronizePA_K && !_appSettings.SynchronizeFS_K && !_appSettings.SynchronizeFZ_K && !_appSettings.SynchronizeMW_K && !_appSettings.SynchronizeRW_K)
            {
                await CoreMethods.DisplayAlert("Informacja", "Nie synchronizujesz żadnego typu dokumentów", "ok");
                return;
            }
            try
            {
                _userDialogs.ShowLoading("Synchronizacja");
                IsButtonEnabled = !IsButtonEnabled;
                await Task.Run(async () =>
                {
                    // Each locally tracked order document and its items are detached before the
                    // orders database is deleted. ToList takes a snapshot first, because detaching
                    // changes Local while it is being looped over.
                    foreach (var document in _ordersContext.Documents.Local.ToList())
                    {
                        foreach (var item in document.Items)
                            _ordersContext.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                        _ordersContext.Entry(document).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    }
                    await _ordersContext.SaveChangesAsync();
                    _ordersContext.DeleteBd();
                    // A new context replaces the one whose database was just deleted.
                    _ordersContext = new OrdersContext();
                    // The documents database is kept, but its tracked documents, their items and
                    // each item's Article are detached. Entry does not accept null, so every item
                    // is expected to have its Article loaded.
                    foreach (var document in _documentsContext.Documents.Local.ToList())
                    {
                        foreach (var item in document.Items)
                        {
                            _documentsContext.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                            _documentsContext.Entry(item.Article).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                        }
                        _documentsContext.Entry(document).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    }
                    // Then every remaining tracked entry is detached; ToList snapshots the entries
                    // so their states can be changed inside the loop. Later queries then build new
                    // instances from the database instead of reusing cached ones.
                    foreach (var item in _documentsContext.ChangeTracker.Entries().ToList())
                        item.State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    foreach (var item in _documentsContext.ChangeTracker.Entries().ToList())
                        item.State = Microsoft.EntityFrameworkCore.EntityState.Detached;

                    await _documentsContext.SaveChangesAsync();
                    
                    // The orders download runs only after both contexts have been reset.
                    await _clientService.GetOrdersDb();
                    _ordersContext.UpdateRange();
                    try
                    {
                        // Clears the system temp directory by deleting it recursively and creating
                        // it again. Any IO error is swallowed, so a locked file does not fail a
                        // sync that has already downloaded its data.
                        var path = Path.GetTempPath();
                        if (Directory.Exists(path))
                            Directory.Delete(path, true);
                        // Created again only if it no longer exists after the delete.
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });

                // Reached only when the background task finished without throwing, including the
                // swallowed temp-directory errors.
                await CoreMethods.DisplayAlert("Informacja", "Synchronizacja zakończona", "Ok");
                _appSettings.Read();
                OrdersBtnDescription = "Ostatnia synchronizacja: " + _appSettings.LastSynchronizationOrders.ToString();
            }

            catch (TimeoutException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");

                });
            }
            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                });
            }
            catch (EndpointNotFoundException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Uwaga", "Nie można połączyć się z serwerem", "Ok");
                });
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, the sound plays here before the alert is posted, on
                // the thread that resumed after the await.
                DependencyService.Get<IAudio>().PlaySound();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                });
            }
            finally
            {
                IsButtonEnabled = !IsButtonEnabled;
                _userDialogs.HideLoading();
            }
        });

        /// <summary>
        /// Fetches warehouse names synchronously into MagList. On any failure it shows the matching
        /// alert and then leaves this page, since synchronization cannot pick a warehouse without
        /// the list. MagList is left unchanged on failure.
        /// </summary>
        public void GetWarehousesName()
        {
            try
            {
                // A null result is stored as is; Init's null check covers that case.
                MagList = _clientService.GetWarehousesName();
            }
            catch (TimeoutException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    // The pop runs only after the alert is dismissed, because both are awaited in
                    // order inside the posted action.
                    await CoreMethods.PopPageModel(false, true);
                });
            }
            catch (WebException)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Informacja", "Przekroczono limit czasu oczekiwania", "Ok");
                    await CoreMethods.PopPageModel(false, true);
                });
            }
            catch (EndpointNotFoundException)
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
                Device.BeginInvokeOnMainThread(async () =>
                {
                    DependencyService.Get<IAudio>().PlaySound();
                    await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
                    await CoreMethods.PopPageModel(false, true);
                });
            }
        }

        /// <summary>
        /// After the user confirms with "Tak", the completed-documents database is deleted and
        /// replaced with a new context. This command does not check IsButtonEnabled and runs on the
        /// calling thread.
        /// </summary>
        public Command RemoveCompletationClicked => new Command(async () =>
            {
                // DisplayAlert with two buttons returns true for "Tak"; "Nie" or closing the
                // dialog returns false and nothing changes.
                if (!await CoreMethods.DisplayAlert("Wyczyść wszystkie skompletowane pozycje",
                    "Po wyczyszczeniu kompletowane dokumenty będą przywrócone do stanu początkowego. Czy na pewno chcesz usunąć skompletowane pozycje?",
                    "Tak", "Nie")) return;
                _documentsContext.Items.RemoveRange();
                _documentsContext.Documents.RemoveRange();
                // The database is deleted before the new context is created, so the field never
                // refers to the deleted store afterwards.
                _documentsContext.DeleteBd();
                _documentsContext = new DocumentsContext();
                foreach (var document in _documentsContext.Documents.Local.ToList())
                {
                    foreach (var item in document.Items)
                    {
                        _documentsContext.Entry(item).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                        _documentsContext.Entry(item.Article).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                    }
                    _documentsContext.Entry(document).State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                }

                foreach (var item in _documentsContext.ChangeTracker.Entries().ToList())
                    item.State = Microsoft.EntityFrameworkCore.EntityState.Detached;
                try
                {
                    // Clears and recreates the system temp directory as OrdersClicked does;
                    // failures are ignored so the reset still counts as done.
                    var path = Path.GetTempPath();
                    if (Directory.Exists(path))
                        Directory.Delete(path, true);
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        );

    }
}
