/*
 * Builds the settings page state from the settings service at construction, then calls Read on it,
 * and exposes a command that navigates to the completion list for a chosen document type.
 */
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class CompletionDocumentsPageModel : FreshBasePageModel
    {
        #region Private Properties

        private AppSettings _settings;

        #endregion

        public AppSettings Settings
        {
            get => _settings;
            set
            {
                // Assigning an equal value raises no change notification.
                if (Equals(_settings, value))
                    return;

                _settings = value;
                RaisePropertyChanged(nameof(Settings));
            }
        }

        /// <summary>
        /// Each get builds a new Command instance.
        /// </summary>
        public Command<DocumentType> ShowCompletionDocuments =>
            new Command<DocumentType>((DocumentType type) =>
            {
                // The document type goes along as init data, pushed non-modally with animation.
                CoreMethods.PushPageModel<CompletionListPageModel>(type, false, true);
            });

        public CompletionDocumentsPageModel(ISettingsService settings)
        {
            Settings = settings.Get();

            // Read runs on the stored instance, so a null from Get fails here.
            Settings.Read();
        }
    }
}
