/*
 * Xamarin.Forms page whose XAML is compiled at build time; its constructor only builds that
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : ContentPage
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LicensePage()
        {
            // Creates the controls declared in XAML, so any code touching them must run after this
            // call.
            InitializeComponent();
        }
    }
}
