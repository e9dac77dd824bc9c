// Stand-in for Acr.UserDialogs: the loading dialog. Like a Forms alert it is handed to the
// platform as a MessagingCenter message, which the renderer stand-in shows.
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public const string ShowLoadingSignalName = "Acr.UserDialogs.ShowLoading";
        public const string HideLoadingSignalName = "Acr.UserDialogs.HideLoading";

        public static IUserDialogs Instance { get; } = new UserDialogs();

        public static void Init(object activity) { }

        public void ShowLoading(string title = null)
            => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<object, string>(this, ShowLoadingSignalName, title));

        public void HideLoading()
            => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<object>(this, HideLoadingSignalName));
    }
}
