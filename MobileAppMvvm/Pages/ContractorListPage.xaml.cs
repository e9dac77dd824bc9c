/*
 * Code-behind for a page compiled from XAML, whose constructor only loads its markup.
 */
using MobileAppMvvm.PageModels;
using MobileAppMvvm.ViewModel;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContractorListPage : ContentPage
    {
        public ContractorListPage()
        {
            // Builds the page from its XAML; named elements are usable only after this call.
            InitializeComponent();
        }
    }
}
