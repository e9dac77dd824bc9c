/*
 * Contract for reading the app version as text and the build as an integer.
 */
namespace MobileAppMvvm.Interfaces
{
    public interface IAppVersion
    {
        string GetVersion();
        int GetBuild();
    }
}
