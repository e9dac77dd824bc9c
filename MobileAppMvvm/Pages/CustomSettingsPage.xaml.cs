using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomSettingsPage : ContentPage
    {
        public CustomSettingsPage()
        {
            // Builds the address entries declared in XAML; without it the page stays empty.
            InitializeComponent();
        }
    }
}
