/*
 * Talks to a JSON-over-HTTP web service whose base address is read from an environment variable.
 * Every call builds a fresh HttpClient with a 15-second timeout. Posts send the device data (app
 * key, device id and app version) to a relative path and throw the response body on any
 * non-success status. Licence requests write a returned licence to the licence file and run
 * LicenseService.CheckLicense on it, and removal deletes the file and returns the app to demo.
 * Reports and blog posts are plain request-and-parse calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CommonM.Models;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.Validators;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace MobileAppMvvm.Services.Concrete
{
    /// <summary>
    /// The maker's web service (licences, reports, news), reached with JSON over HTTP at the
    /// address in MOBILEAPP_REST_URL.
    /// </summary>
    public class RestService : IRestService
    {
        public const string BaseAddressVariable = "MOBILEAPP_REST_URL";

        private readonly AppSettings _appSettings;

        public RestService(AppSettings appSettings)
        {
            _appSettings = appSettings;
        }

        private static Uri Address(string path)
        {
            // The variable is read on every request, so a change takes effect on the next call; an
            // unset or empty value throws before any network use.
            var baseAddress = Environment.GetEnvironmentVariable(BaseAddressVariable);
            if (string.IsNullOrEmpty(baseAddress))
                throw new InvalidOperationException("Brak adresu serwera licencji (" + BaseAddressVariable + ")");
            // The trailing slash is normalised so that the relative path is appended and does not
            // replace the last segment; a base of ".../api" or ".../api/" both resolve "license"
            // to ".../api/license".
            return new Uri(new Uri(baseAddress.TrimEnd('/') + "/"), path);
        }

        /// <summary>
        /// app_ver is null when no IAppVersion implementation is registered.
        /// </summary>
        private DeviceData NewDeviceData() => new DeviceData
        {
            app_id = App.AppDetails.AppKey,
            device_id = LicenseService.GetDeviceId(),
            app_ver = DependencyService.Get<IAppVersion>()?.GetVersion()
        };

        private static async Task<string> Post(string path, DeviceData data)
        {
            // The client is disposed after each request, and a timeout surfaces from PostAsync as
            // a TaskCanceledException.
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(Address(path), content);
            var body = await response.Content.ReadAsStringAsync();
            // The body is read before the status check so that the service's own error text
            // becomes the exception message.
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException(body);
            return body;
        }

        /// <summary>
        /// Asks for a licence for this device; a granted one is saved and checked (an expired one
        /// throws "Licencja wygasła"). The reply's status is the text for the user.
        /// </summary>
        public async Task<string> PostLicense()
        {
            // If the reply has no licence, nothing is saved and the status is still returned. If
            // it has one, the licence is written to the file first, and an invalid or expired
            // licence then throws from CheckLicense.
            var response = JsonConvert.DeserializeObject<ResponseFromLicensePost>(await Post("license", NewDeviceData()));
            await SaveLicense(response);
            return response.status;
        }

        /// <summary>Activation with an invoice number and NIP; a refusal throws its text.</summary>
        public async Task<string> PostLicense(string fvNumber, string nip)
        {
            var data = NewDeviceData();
            data.fv = fvNumber;
            data.nip = nip;
            var response = JsonConvert.DeserializeObject<ResponseFromLicensePost>(await Post("license", data));
            // In this overload an empty licence counts as a refusal, and its status text becomes
            // the exception message.
            if (string.IsNullOrEmpty(response.license))
                throw new LicenseValidator.LicenseInvalidException(response.status);
            await SaveLicense(response);
            return response.status;
        }

        private static async Task SaveLicense(ResponseFromLicensePost response)
        {
            if (string.IsNullOrEmpty(response.license))
                return;
            File.WriteAllText(App.AppDetails.LicenseFilePath, response.license);
            await LicenseService.CheckLicense();
        }

        /// <summary>The service frees this device's licence; a refusal throws.</summary>
        public async Task RemoveLicenseFromServer()
        {
            // The file is deleted and demo restored only after the service accepts; Post throws on
            // a refusal and leaves both untouched, and File.Delete does not throw when the file is
            // already gone.
            await Post("license/remove", NewDeviceData());
            File.Delete(App.AppDetails.LicenseFilePath);
            App.AppDetails.Demo = true;
        }

        private async Task<string> SendReport(string messageType, string messageFromUser)
        {
            var data = NewDeviceData();
            data.message_type = messageType;
            data.user_message = messageFromUser;
            // The reply body is itself a JSON string, so it is deserialized to obtain the plain
            // text.
            return JsonConvert.DeserializeObject<string>(await Post("report", data));
        }

        public Task<string> SendErrorLog(string messageFromUser) => SendReport("error", messageFromUser);

        public Task<string> SendMessageLog(string messageFromUser) => SendReport("message", messageFromUser);

        public Task<string> SendSupportLog(string messageFromUser) => SendReport("support", messageFromUser);

        public Task<string> SendVersionLog(string messageFromUser) => SendReport("version", messageFromUser);

        public async Task<List<Post>> GetBlogPost()
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
            // A non-success status throws from GetStringAsync as an HttpRequestException without
            // the body text, unlike the posts.
            return JsonConvert.DeserializeObject<List<Post>>(await client.GetStringAsync(Address("posts")));
        }
    }
}
