/*
 * Code-behind for a Xamarin.Forms page whose XAML layout is compiled at build time; its
 * constructor only builds that markup.
 */
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages.UserControls.ViewCells;
using MobileAppMvvm.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleListPage : ContentPage
    {
        public ArticleListPage()
        {
            // Creates the XAML-declared controls, so any element named in markup stays null until
            // this call runs.
            InitializeComponent();
        }
    }
}
