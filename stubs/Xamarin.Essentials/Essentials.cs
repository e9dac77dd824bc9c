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
