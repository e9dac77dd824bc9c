/*
 * Code-behind for a Xamarin.Forms content page whose compiled XAML is loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletionManyDocumentsDetailPage : ContentPage
    {
        public CompletionManyDocumentsDetailPage()
        {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
