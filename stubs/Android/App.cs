// Stand-in for Mono.Android's Android.App, .Content, .OS and .Runtime: the application context,
// the activity with its create call, and the package facts the app reads.
using System;
using System.IO;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Bundle savedInstanceState) { }

        /// <summary>What Android does when it creates the activity.</summary>
        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
    }
}

namespace Android.Content
{
    public class Context
    {
        public string PackageName => PackageManager.Manifest.Attribute("package").Value;
        public PackageManager PackageManager { get; } = new PackageManager();
        public AssetManager Assets { get; } = new AssetManager();

        public const string InputMethodService = "input_method";

        public object GetSystemService(string name)
            => name == InputMethodService ? Android.Views.InputMethods.InputMethodManager.Instance : null;
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags { None = 0 }

    public class PackageInfo
    {
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }

    /// <summary>The installed package: the head's AndroidManifest.xml beside the program.</summary>
    public class PackageManager
    {
        private static readonly System.Xml.Linq.XNamespace AndroidNamespace = "http://schemas.android.com/apk/res/android";

        internal static System.Xml.Linq.XElement Manifest
            => System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
            => new PackageInfo
            {
                VersionName = Manifest.Attribute(AndroidNamespace + "versionName").Value,
                VersionCode = int.Parse(Manifest.Attribute(AndroidNamespace + "versionCode").Value)
            };
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: files shipped in the head's Assets folder beside the program.</summary>
    public class AssetManager
    {
        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
            if (!File.Exists(path))
                throw new FileNotFoundException(fileName);
            return new AssetFileDescriptor(path);
        }
    }

    public class AssetFileDescriptor
    {
        public AssetFileDescriptor(string path)
        {
            FileDescriptor = path;
            Length = new FileInfo(path).Length;
        }

        public string FileDescriptor { get; }
        public long StartOffset => 0;
        public long Length { get; }

        public void Close() { }
    }
}

namespace Android.OS
{
    public class Bundle { }

    public static class Build
    {
        public static string Brand => "Generic";
        public static string Model => Environment.MachineName;
        public static string Serial => File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "unknown";
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        public static void UpdateIdValues() { }
    }
}
