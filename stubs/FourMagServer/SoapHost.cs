// Stand-in for the 4MAG server's transport: SOAP 1.1 over HTTP as the app's BasicHttpBinding
// client speaks it. Each operation of IService is read from the request body (one element a
// parameter, DataContractSerializer values), run on the service, and answered as
// <OpResponse><OpResult>; a Stream result goes as base64, an error as a SOAP fault.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using CommonM.Interfaces;

namespace FourMagServer
{
    /// <summary>
    /// Start opens the listener on both loopback names and hands each incoming request to its own
    /// task. Invoke picks the IService method whose name matches the first element of the body. It
    /// fills missing parameters with their default value or null and runs the call under a lock on
    /// the service, so calls never overlap. Answer unwraps a TargetInvocationException to report
    /// the inner error in a fault with status 500.
    /// </summary>
    public class SoapHost : IDisposable
    {
        private const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Tempuri = "http://tempuri.org/";
        private readonly HttpListener _listener = new HttpListener();
        private readonly IService _service;

        public SoapHost(IService service, int port)
        {
            _service = service;
            Port = port;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            // The app may also name this machine by its host name.
            _listener.Prefixes.Add($"http://localhost:{port}/");
        }

        public int Port { get; }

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
            byte[] reply;
            try
            {
                reply = Invoke(XDocument.Load(context.Request.InputStream));
                context.Response.StatusCode = 200;
            }
            catch (Exception exception)
            {
                var error = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                Console.WriteLine("fault: " + error.Message);
                reply = Envelope(writer =>
                {
                    writer.WriteStartElement("s", "Fault", Soap);
                    writer.WriteElementString("faultcode", "s:Client");
                    writer.WriteStartElement("faultstring");
                    writer.WriteAttributeString("xml", "lang", null, "pl-PL");
                    writer.WriteString(error.Message);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                });
                context.Response.StatusCode = 500;
            }
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(reply, 0, reply.Length);
            context.Response.Close();
        }

        private byte[] Invoke(XDocument request)
        {
            var call = request.Root.Element(XName.Get("Body", Soap)).Elements().First();
            var operation = typeof(IService).GetMethods().Single(m => m.Name == call.Name.LocalName);
            var arguments = operation.GetParameters().Select(p =>
            {
                var element = call.Element(XName.Get(p.Name, Tempuri));
                if (element == null)
                    return p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
                using var reader = element.CreateReader();
                return new DataContractSerializer(p.ParameterType, p.Name, Tempuri).ReadObject(reader, false);
            }).ToArray();
            Console.WriteLine("call: " + operation.Name);
            object result;
            lock (_service)
                result = operation.Invoke(_service, arguments);
            return Envelope(writer =>
            {
                writer.WriteStartElement(operation.Name + "Response", Tempuri);
                if (operation.ReturnType != typeof(void))
                {
                    var type = operation.ReturnType;
                    if (result is Stream stream)
                    {
                        using var copy = new MemoryStream();
                        stream.CopyTo(copy);
                        result = copy.ToArray();
                        type = typeof(byte[]);
                    }
                    new DataContractSerializer(type, operation.Name + "Result", Tempuri).WriteObject(writer, result);
                }
                writer.WriteEndElement();
            });
        }

        private static byte[] Envelope(Action<XmlWriter> body)
        {
            using var buffer = new MemoryStream();
            using (var writer = XmlWriter.Create(buffer, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
            {
                writer.WriteStartElement("s", "Envelope", Soap);
                writer.WriteStartElement("s", "Body", Soap);
                body(writer);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            return buffer.ToArray();
        }
    }
}
