/*
 * Shows a short Android toast for the shared IMessage interface, registered so Xamarin.Forms
 * dependency lookups resolve it.
 */
using Android.App;
using Android.Widget;
using MobileAppMvvm.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MobileAppMvvm.Droid.PlatformMethods.AndroidToast))]
namespace MobileAppMvvm.Droid.PlatformMethods
{
    public class AndroidToast : IMessage
    {
        public void MakeToast(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
