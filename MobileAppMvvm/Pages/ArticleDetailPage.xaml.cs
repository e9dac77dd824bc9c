/*
 * Code-behind for a Xamarin.Forms content page whose XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleDetailPage : ContentPage
    {
        public ArticleDetailPage()
        {
            // Builds the XAML-declared elements, which exist only after this call.
            InitializeComponent();
        }
    }
}
