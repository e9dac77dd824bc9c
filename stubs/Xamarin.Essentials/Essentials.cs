// Stand-in for the Xamarin.Essentials members the app calls (the served package's .NET build
// throws on every platform call): the clipboard keeps its text in memory, vibration prints.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        private static string _text;

        public static bool HasText => !string.IsNullOrEmpty(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public static class Vibration
    {
        public static void Vibrate(double duration) => Console.WriteLine("vibration: " + duration + " ms");
    }
}

namespace Xamarin.Essentials
{
    public class PickOptions
    {
        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
        public string FileName => System.IO.Path.GetFileName(FullPath);

        public System.Threading.Tasks.Task<System.IO.Stream> OpenReadAsync()
            => System.Threading.Tasks.Task.FromResult<System.IO.Stream>(System.IO.File.OpenRead(FullPath));
    }

    /// <summary>
    /// The device's file picker: it returns the file that NextPick names (then forgets it), or
    /// nothing when the user picks nothing.
    /// </summary>
    public static class FilePicker
    {
        public static string NextPick { get; set; }

        public static System.Threading.Tasks.Task<FileResult> PickAsync(PickOptions options = null)
        {
            var path = NextPick;
            NextPick = null;
            return System.Threading.Tasks.Task.FromResult(path == null ? null : new FileResult(path));
        }
    }
}
