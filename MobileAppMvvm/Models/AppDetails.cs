/*
 * Holds app flags: demo mode, on by default, a license-checked flag, and a license file path under
 * local application data.
 */
using System;
using System.IO;

namespace MobileAppMvvm.Models
{
    public class AppDetails
    {
        public bool Demo { get; set; }= true;
        public readonly string AppKey = "{00000000-0000-0000-0000-000000000000}";
        public bool isLicenseChecked { get; set; }
        public readonly string LicenseFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Licence.key");
    }
}
