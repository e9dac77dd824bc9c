/*
 * Code-behind for a Xamarin.Forms page whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SynchronizationSettingsPage : ContentPage
	{
		public SynchronizationSettingsPage ()
		{
			// Builds the XAML controls; named elements are null until this runs.
			InitializeComponent ();
		}
	}
}
