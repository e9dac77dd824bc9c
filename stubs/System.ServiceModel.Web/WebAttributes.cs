// Stand-in for the REST attributes of .NET Framework's System.ServiceModel.Web, which .NET's WCF
// client packages lack. They only mark IService's operations; nothing here reads them.
using System;

namespace System.ServiceModel.Web
{
    public enum WebMessageFormat
    {
        Xml,
        Json
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebGetAttribute : Attribute
    {
        public string UriTemplate { get; set; }
        public WebMessageFormat ResponseFormat { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class WebInvokeAttribute : Attribute
    {
        public string UriTemplate { get; set; }
        public string Method { get; set; } = "POST";
        public WebMessageFormat ResponseFormat { get; set; }
    }
}
