/*
 * Xamarin.Forms page that loads application settings from the injected service when it is built
 * and works out whether two extra fields should be visible. Each flag is true only when the proxy
 * type is "BaselinkerProxy" and its matching show setting is on.
 */
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletionListPage : ContentPage
    {
        public readonly Models.AppSettings _appSettings;

        /// <summary>
        /// These are plain public fields, so changing them later raises no property-change
        /// notification.
        /// </summary>
        public bool ExtraField1Visible;
        public bool ExtraField2Visible;

        public CompletionListPage(ISettingsService settingsService)
        {
            InitializeComponent();
                  
            _appSettings = settingsService.Get();

            _appSettings.Read();

            // An exact, case-sensitive string match.
            if (_appSettings.ProxyType == "BaselinkerProxy")
            {
                if (_appSettings.BsExtraField1dShow)
                {
                    ExtraField1Visible = true;
                }
                else
                {
                    ExtraField1Visible = false;
                }

                if (_appSettings.BsExtraField2dShow)
                   {
                    ExtraField2Visible = true;
                }
                else
                {
                    ExtraField2Visible = false;
                }

            }
            else
            {
                // Any other proxy type, including null, hides both fields whatever the show
                // settings say.
                ExtraField1Visible = false;
                ExtraField2Visible = false;

            }
        }



    }
}
