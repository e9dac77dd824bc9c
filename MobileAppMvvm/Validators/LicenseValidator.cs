/*
 * Checks a decoded licence against its rules in order. The licence must exist with a device id,
 * must be issued to one of the given device ids, and must have a parseable expiry date that is not
 * before today. The first rule that fails throws LicenseInvalidException with its own message.
 */
using System;
using System.Globalization;
using System.Linq;
using MobileAppMvvm.Models;

namespace MobileAppMvvm.Validators
{
    /// <summary>
    /// The rules a licence must meet: it names this device and it has not expired.
    /// </summary>
    public static class LicenseValidator
    {
        public class LicenseInvalidException : Exception
        {
            public LicenseInvalidException(string message) : base(message) { }
        }

        public static void Validate(Licence licence, params string[] deviceIds)
        {
            if (licence == null || string.IsNullOrEmpty(licence.DeviceID))
                throw new LicenseInvalidException("Nieprawidłowy plik licencji");
            // Case is ignored and any listed id may match, which is how LicenseService accepts
            // both the current and the old device id.
            if (!deviceIds.Any(id => string.Equals(id, licence.DeviceID, StringComparison.OrdinalIgnoreCase)))
                throw new LicenseInvalidException("Licencja nie jest przeznaczona dla tego urządzenia");
            if (!DateTime.TryParse(licence.ExpirationDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var expiration))
                throw new LicenseInvalidException("Nieprawidłowa data ważności licencji");
            // Only the date part counts, so a licence that expires today remains valid until
            // tomorrow.
            if (expiration.Date < DateTime.Today)
                throw new LicenseInvalidException("Licencja wygasła");
        }
    }
}
