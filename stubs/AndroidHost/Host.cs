// Stand-in for Android itself: it makes the app's private folders under one sandbox folder,
// creates the launcher activity on the main looper and keeps the looper running until the app
// quits. Tests use Start and Run to do the same in-process.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;
using MobileAppMvvm.Droid;

namespace AndroidHost
{
    public static class Host
    {
        private static Thread _looperThread;

        public static int Main(string[] args)
        {
            Prepare(args.Length > 0 ? args[0] : "appdata");
            Looper.MainLooper.Post(CreateActivity);
            Looper.MainLooper.Loop();
            return 0;
        }

        /// <summary>
        /// The app's folders: files (its LocalApplicationData), cache (its temp folder) and the
        /// device's own files; set before any app type loads.
        /// </summary>
        public static string Prepare(string sandbox)
        {
            sandbox = Path.GetFullPath(sandbox);
            var files = Path.Combine(sandbox, "files");
            var cache = Path.Combine(sandbox, "cache");
            Directory.CreateDirectory(files);
            Directory.CreateDirectory(cache);
            Environment.SetEnvironmentVariable("ANDROID_SANDBOX", sandbox);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", files);
            Environment.SetEnvironmentVariable("TMPDIR", cache + Path.DirectorySeparatorChar);
            return sandbox;
        }

        private static void CreateActivity() => new MainActivity().PerformCreate(null);

        /// <summary>
        /// Starts the app in this process on an emptied sandbox, as Android starts it after an
        /// install; the main looper runs on its own thread.
        /// </summary>
        public static void Start(string sandbox)
        {
            // A late write of the app this one replaces may still land in the folder: try again.
            for (var tries = 0; Directory.Exists(sandbox); tries++)
            {
                try { Directory.Delete(sandbox, true); }
                catch (IOException) when (tries < 20) { Thread.Sleep(50); }
            }
            Prepare(sandbox);
            if (_looperThread == null)
            {
                _looperThread = new Thread(Looper.MainLooper.Loop) { IsBackground = true, Name = "main" };
                _looperThread.Start();
            }
            Run(() =>
            {
                Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                CreateActivity();
            });
        }

        /// <summary>Runs the action on the main looper and waits for it.</summary>
        public static void Run(Action action) => Run<object>(() => { action(); return null; });

        public static T Run<T>(Func<T> function)
        {
            if (Looper.MainLooper.IsCurrentThread)
                return function();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Looper.MainLooper.Post(() =>
            {
                try { done.SetResult(function()); }
                catch (Exception exception) { done.SetException(exception); }
            });
            return done.Task.GetAwaiter().GetResult();
        }
    }
}
