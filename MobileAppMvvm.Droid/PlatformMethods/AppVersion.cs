/*
 * Reports the installed package's version name and version code for IAppVersion, registered with
 * the Xamarin.Forms dependency service; each call fetches package info afresh.
 */
using MobileAppMvvm.Droid.PlatformMethods;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(MobileAppMvvm.Droid.PlatformMethods.AppVersion))]
namespace MobileAppMvvm.Droid.PlatformMethods
{
    using Application = Android.App.Application;

    public class AppVersion : MobileAppMvvm.Interfaces.IAppVersion
    {
        public string GetVersion()
        {
            var context = Application.Context;
            var pm = context.PackageManager;
            // Flags 0 asks for basic package info, which already carries the version fields.
            var info = pm.GetPackageInfo(context.PackageName, 0);
            return info.VersionName;
        }

        public int GetBuild()
        {
            var context = Application.Context;
            var pm = context.PackageManager;
            var info = pm.GetPackageInfo(context.PackageName, 0);
            // VersionCode is the integer build number, unlike the display string from GetVersion.
            return info.VersionCode;
        }
    }
}
