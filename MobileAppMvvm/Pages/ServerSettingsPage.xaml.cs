/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ServerSettingsPage : ContentPage
    {
        public ServerSettingsPage()
        {
            // Builds the page's XAML-defined controls.
            InitializeComponent();
        }
    }
}
