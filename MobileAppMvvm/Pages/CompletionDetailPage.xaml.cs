/*
 * A XAML content page whose markup is compiled at build time and loaded in its constructor.
 */
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompletionDetailPage : ContentPage
    {
        public CompletionDetailPage()
        {
            // Creates the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
