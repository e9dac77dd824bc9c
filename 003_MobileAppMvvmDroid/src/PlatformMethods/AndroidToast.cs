using Android.App;
using Android.Widget;
using MobileAppMvvm.Interfaces;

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
