// Stand-in for the maker's web service that RestService calls, on 127.0.0.1: licences (always
// refused: this stand-in grants none), reports (stored in reports.json in its state folder and
// answered with their number) and news posts (posts.json beside the program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonM.Models;
using Newtonsoft.Json;

namespace WebServices
{
    public class WebServicesHost : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _reportsPath;

        public WebServicesHost(int port, string stateFolder)
        {
            Directory.CreateDirectory(stateFolder);
            _reportsPath = Path.Combine(stateFolder, "reports.json");
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        /// <summary>The reports received so far.</summary>
        public List<DeviceData> Reports
            => File.Exists(_reportsPath) ? JsonConvert.DeserializeObject<List<DeviceData>>(File.ReadAllText(_reportsPath)) : new List<DeviceData>();

        public void Start()
        {
            _listener.Start();
            Task.Run(Listen);
        }

        public void Dispose() => _listener.Close();

        private async Task Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var path = context.Request.Url.AbsolutePath.Trim('/');
            var body = new StreamReader(context.Request.InputStream).ReadToEnd();
            Console.WriteLine("request: " + context.Request.HttpMethod + " /" + path);
            var (status, reply) = path switch
            {
                "license" => (200, JsonConvert.SerializeObject(Refuse(JsonConvert.DeserializeObject<DeviceData>(body)))),
                "license/remove" => (404, "Brak licencji zarejestrowanej dla tego urządzenia"),
                "report" => (200, JsonConvert.SerializeObject(Store(JsonConvert.DeserializeObject<DeviceData>(body)))),
                "posts" => (200, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "posts.json"))),
                _ => (404, "Nie ma takiej usługi")
            };
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static ResponseFromLicensePost Refuse(DeviceData device)
            => new ResponseFromLicensePost
            {
                status = string.IsNullOrEmpty(device.fv) && string.IsNullOrEmpty(device.nip)
                    ? "Brak licencji dla urządzenia " + device.device_id + ", aplikacja działa w wersji demo"
                    : $"Nie przyznano licencji: brak zamówienia dla faktury {device.fv} i NIP {device.nip}",
                license = null
            };

        private string Store(DeviceData report)
        {
            lock (this)
            {
                var reports = Reports;
                reports.Add(report);
                File.WriteAllText(_reportsPath, JsonConvert.SerializeObject(reports, Formatting.Indented));
                return $"Zgłoszenie nr {reports.Count} ({report.message_type}) zostało przyjęte";
            }
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9996;
            new WebServicesHost(port, args.Length > 1 ? args[1] : "webservices-state").Start();
            Console.WriteLine($"web service stand-in on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
