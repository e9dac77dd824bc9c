/*
 * Builds a page whose contractor order button is greyed out and disabled when the loaded settings
 * name the "BaselinkerProxy" proxy type. The grey comes from ColorBackground, a property that
 * raises change notification when set.
 */
using CommonM.Models;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Pages.UserControls.BigButton;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletionDocumentsPage : ContentPage
    {
        private readonly Models.AppSettings _appSettings;
        public  CompletionDocumentsPage(ISettingsService settingsService)
        {
            InitializeComponent();
            _appSettings = settingsService.Get();
            _appSettings.Read();

            if (_appSettings.ProxyType == "BaselinkerProxy")
            {
                // Field initializers run before the constructor body, so this assigns the default
                // #BFBFBF.
                ContractorOrderBtn.BtnBackgroundColor = ColorBackground;
                ContractorOrderBtn.IsEnabled = false;
            }
        }
        
        public Color ColorBackground
        {
            get => _colorBackground;
            set
            {
                // Setting the same colour returns early, so no redundant PropertyChanged is
                // raised.
                if (_colorBackground == value) return;
                _colorBackground = value;
                OnPropertyChanged(nameof(ColorBackground));
            }
        }
        private Color _colorBackground = Color.FromHex("#BFBFBF");
    }
}
