/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SidebarPage : ContentPage
    {
        public SidebarPage()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
