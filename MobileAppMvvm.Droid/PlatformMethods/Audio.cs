/*
 * Plays either the device's default notification sound or a bundled asset file for IAudio. Each
 * asset call creates its own MediaPlayer, which starts once prepared and releases itself on
 * completion.
 */
using Android.App;
using Android.Content.Res;
using Android.Media;
using MobileAppMvvm.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(MobileAppMvvm.Droid.PlatformMethods.Audio))]
namespace MobileAppMvvm.Droid.PlatformMethods
{
    public class Audio : IAudio
    {
        MediaPlayer _mediaPlayer;

        public void PlaySound()
        {
            var notificationUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            var ringtone = RingtoneManager.GetRingtone(Application.Context, notificationUri);
            ringtone.Play();
        }

        public void PlayAudioFile(string fileName)
        {
            MediaPlayer player = new MediaPlayer();
            // OpenFd requires the asset to be stored uncompressed in the package.
            AssetFileDescriptor fd = Application.Context.Assets.OpenFd(fileName);
            player.Prepared += (s, e) =>
            {
                player.Start();
            };
            // Release frees the player after playback; no other reference keeps it.
            player.Completion += (s, e) => player.Release();
            player.SetDataSource(fd.FileDescriptor, fd.StartOffset, fd.Length);
            // The descriptor may be closed once SetDataSource returns.
            fd.Close();
            player.Prepare();
        }
    }
}
