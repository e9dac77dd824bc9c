/*
 * Describes a printer by name and MAC address; ToString returns Name, so text displays show the
 * name.
 */
namespace MobileAppMvvm.Models
{
    public class MobilePrinter
    {
        public string Name { get; set; }

        public string MacAddress { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
