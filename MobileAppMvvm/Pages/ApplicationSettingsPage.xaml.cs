/*
 * Code-behind for the application settings page; the constructor only loads the compiled XAML
 * layout, and the class adds no other behaviour.
 */
using Refractored.FabControl;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.InputKit.Shared.Controls;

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
