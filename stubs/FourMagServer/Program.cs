// Starts the 4MAG server stand-in on 127.0.0.1: FourMagServer [port=9995] [state folder].
using System;
using System.IO;
using System.Threading;
using Newtonsoft.Json;

namespace FourMagServer
{
    public static class Program
    {
        /// <summary>The server with the data beside the program, listening on 127.0.0.1.</summary>
        public static (SoapHost Host, FourMagService Service) Start(int port, string stateFolder)
        {
            var data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var service = new FourMagService(data, stateFolder);
            var host = new SoapHost(service, port);
            host.Start();
            return (host, service);
        }

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 9995;
            Start(port, args.Length > 1 ? args[1] : "fourmag-state");
            Console.WriteLine($"4MAG server stand-in on http://127.0.0.1:{port}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
