using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;

namespace MobileAppMvvm.Services.Concrete
{
    /// <summary>
    /// Hands every caller the one AppSettings of the app, read from the settings file (the
    /// first read writes the defaults).
    /// </summary>
    public class SettingsService : ISettingsService
    {
        private readonly AppSettings _settings;

        public SettingsService(AppSettings settings)
        {
            _settings = settings;
            _settings.Read();
        }

        public AppSettings Get() => _settings;
    }
}
