/*
 * Android launcher activity: initialises the popup plugin, the user dialogs and Xamarin.Forms,
 * then runs the shared App.
 */
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MobileAppMvvm.Droid
{
    [Activity(Label = "4MAG", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            UserDialogs.Init(this);
            Forms.Init(this, savedInstanceState);
            // Must follow the Init calls, because App's constructor builds Forms pages and
            // registers UserDialogs.Instance.
            LoadApplication(new App());
        }
    }
}
