/*
 * Carries licence data as four strings; ExpirationDate is plain text, so this class does no date
 * parsing.
 */
namespace MobileAppMvvm.Models
{
    public class Licence
    {
        public string ApplicationName { get; set; }

        public string ExpirationDate { get; set; }

        public string LicenceKey { get; set; }

        public string DeviceID { get; set; }
    }
}
