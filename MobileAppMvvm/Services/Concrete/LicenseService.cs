using System;
using System.IO;
using System.Threading.Tasks;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Validators;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace MobileAppMvvm.Services.Concrete
{
    /// <summary>
    /// The licence file: without one the app stays in demo; a file must decrypt with the app key
    /// to a licence for this device that has not expired, and only then the demo ends.
    /// </summary>
    public static class LicenseService
    {
        private static ILicenseChecker Checker => DependencyService.Get<ILicenseChecker>();

        public static string GetDeviceId() => Checker.GetDeviceId();

        public static Task CheckLicense()
        {
            if (!File.Exists(App.AppDetails.LicenseFilePath))
                return Task.CompletedTask;
            Validate(File.ReadAllText(App.AppDetails.LicenseFilePath));
            App.AppDetails.Demo = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// The user picks a licence file; a valid one is copied to the licence path and ends the
        /// demo, any other is refused and nothing changes.
        /// </summary>
        public static async Task ChoseLicenseFile()
        {
            var file = await FilePicker.PickAsync();
            if (file == null)
                throw new LicenseValidator.LicenseInvalidException("Nie wybrano pliku licencji");
            var content = File.ReadAllText(file.FullPath);
            Validate(content);
            File.WriteAllText(App.AppDetails.LicenseFilePath, content);
            await CheckLicense();
        }

        private static void Validate(string content)
        {
            Licence licence;
            try
            {
                licence = JsonConvert.DeserializeObject<Licence>(Checker.Decrypt(content.Trim(), App.AppDetails.AppKey));
            }
            catch (Exception)
            {
                throw new LicenseValidator.LicenseInvalidException("Nieprawidłowy plik licencji");
            }
            LicenseValidator.Validate(licence, Checker.GetDeviceId(), Checker.GetOldDeviceId());
        }
    }
}
