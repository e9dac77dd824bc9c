/*
 * Builds a Xamarin.Forms page that, on construction, gets the app settings from the injected
 * service and reads them. When the proxy type is "BaselinkerProxy", it tints three buttons with
 * the page's background colour and disables them. The colour property raises change notification
 * for bindings.
 */
using CommonM.Models;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentsPage : ContentPage
    {
        private readonly AppSettings _appSettings;
        public Color ColorBackground
        {
            get => backgroundColor;
            set
            {
                // Equal values return early, so bindings get no redundant PropertyChanged.
                if (backgroundColor == value)
                {
                    return;
                }

                backgroundColor = value;
                this.OnPropertyChanged(nameof(ColorBackground));
            }
        }
        Color backgroundColor = Color.FromHex("#BFBFBF");
        public DocumentsPage(ISettingsService settingsService)
        {
            InitializeComponent();
            _appSettings = settingsService.Get();
            // Read runs before ProxyType is checked below.
            _appSettings.Read();
            // Case-sensitive exact match; any other value leaves all three buttons enabled and
            // untinted.
            if (_appSettings.ProxyType == "BaselinkerProxy")
            {
                ExternalAcceptanceBtn.BtnBackgroundColor = ColorBackground;
                ExternalAcceptanceBtn.IsEnabled = false;

                ExternalDeliveryBtn.BtnBackgroundColor = ColorBackground;
                ExternalDeliveryBtn.IsEnabled = false;

                StocktakingBtn.BtnBackgroundColor = ColorBackground;
                StocktakingBtn.IsEnabled = false;
            }
        }
    }
}
