/*
 * Four back-end kinds numbered 0 to 3; IService.GetProxyType returns a string instead.
 */
using System.Xml.Serialization;

namespace CommonM.Models
{
    public enum ProxyTypeEnum
    {
        Subiekt = 0,
        Nexo = 1,
        Navireo = 2,
        Baselinker = 3,
    }
}
