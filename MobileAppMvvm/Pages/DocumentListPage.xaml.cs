/*
 * Code-behind for a Xamarin.Forms page whose XAML is compiled at build time; the constructor only
 * loads that markup.
 */
using MobileAppMvvm.Pages.UserControls.ViewCells;
using MobileAppMvvm.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DocumentListPage : ContentPage
    {
        public DocumentListPage()
        {
            // Builds the controls declared in XAML, so code must not use named elements before
            // this call.
            InitializeComponent();
        }
    }
}
