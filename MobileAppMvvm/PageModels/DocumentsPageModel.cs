/*
 * Decides whether the user may open document screens, based on permission flags in the app
 * settings. The constructor fetches the settings object from the settings service and calls Read
 * on it, so stored values are loaded before any command runs. Both commands read the flags each
 * time they execute, not when they are created. ShowDocumentList pushes the document list page for
 * a given document type only when that type's UPS_CanAddNew flag is set, and otherwise shows an
 * alert. ShowCompletionDocuments needs a completion permission and at least one enabled
 * synchronization flag before it pushes the completion page.
 */
using System;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.Helpers;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class DocumentsPageModel : FreshBasePageModel
    {
        /// <summary>
        /// Backing store shared by both commands, which read their flags from whatever instance is
        /// held here when they execute.
        /// </summary>
        private AppSettings _appSettings;

        /// <summary>
        /// The property is public despite its underscore name. The setter also raises change
        /// notifications for both command properties. Each getter builds a new Command, so the
        /// notification makes bound views fetch fresh command instances. Assigning the same
        /// instance again does nothing because of the Equals check.
        /// </summary>
        public AppSettings _settings
        {
            get { return _appSettings; }
            set
            {
                if (object.Equals(_appSettings, value)) return;

                _appSettings = value;

                RaisePropertyChanged(nameof(ShowDocumentList));
                RaisePropertyChanged(nameof(ShowCompletionDocuments));

                RaisePropertyChanged(nameof(_settings));
            }
        }

        public DocumentsPageModel(ISettingsService settings)
        {
            // Read is applied to the instance returned by Get, so the permission flags reflect
            // what was saved before this page model was created.
            _settings = settings.Get();
            _settings.Read();
        }

        /// <summary>
        /// Each read of this property creates a new Command whose parameter is the DocumentType
        /// bound in the view. Every case checks only its own flag. For example, WZ with
        /// UPS_CanAddNewWZ true pushes DocumentListPageModel with WZ as init data; with the flag
        /// false, an alert naming WZ is shown and the page stays.
        /// </summary>
        public Command<DocumentType> ShowDocumentList
        {
            get
            {
                return new Command<DocumentType>(type =>
                {
                    switch (type)
                    {
                        case DocumentType.PZ:
                        {
                            // The arguments pass the type as init data, push non-modally and
                            // animate. Neither the push nor the alert is awaited, so the command
                            // returns at once.
                            if (_settings.UPS_CanAddNewPZ)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia PZ", "Ok");
                            break;
                        }
                        case DocumentType.PZV:
                        {
                            if (_settings.UPS_CanAddNewPZV)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia PZv", "Ok");
                            break;
                        }
                        case DocumentType.WZ:
                        {
                            if (_settings.UPS_CanAddNewWZ)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia WZ", "Ok");
                            break;
                        }
                        case DocumentType.WZV:
                        {
                            if (_settings.UPS_CanAddNewWZV)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia WZv", "Ok");
                            break;
                        }
                        case DocumentType.RW:
                        {
                            if (_settings.UPS_CanAddNewRW)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia RW", "Ok");
                            break;
                        }
                        case DocumentType.MM:
                        {
                            if (_settings.UPS_CanAddNewMM)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia MM", "Ok");
                            break;
                        }
                        case DocumentType.INW:
                        {
                            if (_settings.UPS_CanAddNewINW)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia INW", "Ok");
                            break;
                        }
                        case DocumentType.PW:
                        {
                            if (_settings.UPS_CanAddNewPW)
                                CoreMethods.PushPageModel<DocumentListPageModel>(type, false, true);
                            else
                                CoreMethods.DisplayAlert("Informacja",
                                    "Nie masz uprawnień do tworzenia PW", "Ok");
                            break;
                        }
                        // Any DocumentType value without its own case lands here and shows a
                        // generic alert instead of navigating.
                        default:
                        {
                            CoreMethods.DisplayAlert("Informacja", "Brak zdefiniowaneo dokumentu do dodania",
                                "Ok");
                            break;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Two gates apply in order: the completion permission is checked first, then at least one
        /// of nine Synchronize flags must be true. If every flag is false, a "nothing configured"
        /// alert is shown, even when the permission is granted.
        /// </summary>
        public Command ShowCompletionDocuments
        {
            get
            {
                return new Command(() =>
                {
                    if (_settings.UPS_CanCompletedDods)
                    {
                        // A single enabled flag is enough; for example, only SynchronizeZD true
                        // still pushes CompletionDocumentsPageModel, with true as init data.
                        if (_settings.SynchronizePZ_K || _settings.SynchronizeWZ_K ||
                            _settings.SynchronizeZD || _settings.SynchronizeZK ||
                            _settings.SynchronizeFS_K || _settings.SynchronizePA_K ||
                            _settings.SynchronizeFZ_K || _settings.SynchronizeMW_K ||
                            _settings.SynchronizeRW_K)
                            CoreMethods.PushPageModel<CompletionDocumentsPageModel>(true);
                        else
                            CoreMethods.DisplayAlert("Informacja",
                                "Nie ustawiono żadnych dokumentów do kompletacji", "Ok");
                    }
                    else
                        CoreMethods.DisplayAlert("Informacja",
                            "Nie masz uprawnień do kompletowania dokumentów", "Ok");
                });
            }
        }
    }
}
