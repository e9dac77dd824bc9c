using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using AndroidHost;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MobileAppMvvm.Tests
{
    /// <summary>
    /// Starts the app as AndroidHost does, in an emptied sandbox beside the tests, and acts as a
    /// user on the main looper.
    /// </summary>
    public class AppDriver
    {
        public static readonly string Sandbox = Path.Combine(AppContext.BaseDirectory, "sandbox");

        public string Files => Path.Combine(Sandbox, "files");

        private int _firstLine;

        public AppDriver()
        {
            _firstLine = Screen.Lines.Count;
            Host.Start(Sandbox);
        }

        public void Run(Action action) => Host.Run(action);

        public T Run<T>(Func<T> function) => Host.Run(function);

        /// <summary>The lines the renderer printed since the start.</summary>
        public string[] Lines => Screen.Lines.Skip(_firstLine).ToArray();

        public void WaitFor(Func<bool> condition, string what, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("Waited for " + what + "; screen:\n" + string.Join("\n", Lines.TakeLast(15)));
                Thread.Sleep(20);
            }
        }

        public void WaitForLine(string text) => WaitFor(() => Lines.Any(l => l.Contains(text)), "a line with " + text);

        /// <summary>The page the user sees.</summary>
        public Page CurrentPage => Run(() => Visible(Application.Current.MainPage));

        private static Page Visible(Page page) => page switch
        {
            NavigationPage navigation => Visible(navigation.CurrentPage),
            MasterDetailPage masterDetail => Visible(masterDetail.Detail),
            _ => page
        };

        public T PageModel<T>() where T : class
        {
            WaitFor(() => Visible(Application.Current.MainPage).BindingContext is T, "the page of " + typeof(T).Name);
            return (T)CurrentPage.BindingContext;
        }

        public void Execute(ICommand command, object parameter = null) => Run(() => command.Execute(parameter));

        /// <summary>Waits for an open dialog whose text holds this and answers it.</summary>
        public Dialog Answer(string text, string button)
        {
            Dialog dialog = null;
            WaitFor(() => (dialog = Screen.Dialogs.FirstOrDefault(d => (d.Title + " " + d.Message).Contains(text))) != null, "a dialog with " + text);
            Run(() => dialog.Answer(button));
            return dialog;
        }
    }
}
