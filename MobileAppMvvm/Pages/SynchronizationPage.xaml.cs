/*
 * Loads the app settings when the page is built and, only when the proxy type is
 * "BaselinkerProxy", shows the contractors button disabled and tinted with the page's background
 * color.
 */
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MobileAppMvvm.Models;

namespace MobileAppMvvm.Pages
{
  [XamlCompilation (XamlCompilationOptions.Compile)]
  public partial class SynchronizationPage : ContentPage
  {
    private readonly AppSettings _appSettings;

    public Color ColorBackground
    {
      get => _colorBackground;
      set
      {
        // Setting the same color again raises no PropertyChanged event.
        if (_colorBackground == value)
        {
          return;
        }

        _colorBackground = value;
        OnPropertyChanged(nameof(ColorBackground));
      }
    }
    private Color _colorBackground = Color.FromHex("#BFBFBF");
    
    public SynchronizationPage(ISettingsService settingsService)
    {
      InitializeComponent();
      _appSettings = settingsService.Get();    
      // Read runs on the settings object before ProxyType is checked below.
      _appSettings.Read();

      if (_appSettings.ProxyType == "BaselinkerProxy")
      {
        // The color is copied here once, during construction.
        BtnContractors.BtnBackgroundColor = ColorBackground;
        BtnContractors.IsVisible = true;
        BtnContractors.IsEnabled = false;        
      }
     
    }
  }
}
