/*
 * Contract with a single call returning the application's AppSettings.
 */
using MobileAppMvvm.Models;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface ISettingsService
    {
        AppSettings Get();
    }
}
