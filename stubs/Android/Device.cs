// Stand-in for the device behind the Mono.Android calls: its files live in the sandbox folder
// that AndroidHost makes (ANDROID_SANDBOX, else the parent of the app's data folder).
using System;
using System.IO;

namespace Android
{
    public static class Sandbox
    {
        public static string Path =>
            Environment.GetEnvironmentVariable("ANDROID_SANDBOX")
            ?? Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create)).FullName;

        /// <summary>The folder of the device stand-ins' files (paired devices, printer output, assets).</summary>
        public static string DevicePath(string name)
        {
            var folder = System.IO.Path.Combine(Path, "device");
            Directory.CreateDirectory(folder);
            return System.IO.Path.Combine(folder, name);
        }
    }
}
