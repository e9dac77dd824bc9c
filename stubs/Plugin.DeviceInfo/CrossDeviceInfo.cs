// Stand-in for Plugin.DeviceInfo: the device's id, read from this machine's id.
using System;
using System.IO;

namespace Plugin.DeviceInfo
{
    public interface IDeviceInfo
    {
        string Id { get; }
    }

    public class CrossDeviceInfo : IDeviceInfo
    {
        public static IDeviceInfo Current { get; } = new CrossDeviceInfo();

        public string Id
        {
            get
            {
                foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (File.Exists(path))
                        return File.ReadAllText(path).Trim();
                // Falls back to the host name when neither id file exists.
                return Environment.MachineName;
            }
        }
    }
}
