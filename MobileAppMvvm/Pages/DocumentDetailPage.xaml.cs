/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time.
 */
using FreshMvvm;
using MobileAppMvvm.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentDetailPage : ContentPage
    {
        public DocumentDetailPage()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
