using MobileAppMvvm.Model;
using MobileAppMvvm.Model.Job;
using MobileAppMvvm.Options;
using MobileAppMvvm.ViewModels;
using Refractored.FabControl;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InputKit.Shared.Controls;
using Plugin.InputKit.Shared.Helpers;
using Plugin.InputKit.Shared.Validations;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingsPage : ContentPage
    {
        public ApplicationSettingsPage()
        {
            InitializeComponent();
        }
    }
}
