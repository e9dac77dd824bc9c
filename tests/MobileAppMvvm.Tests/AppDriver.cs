using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Input;
using AndroidHost;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: MobileAppMvvm.Tests.NoMainThreadException]

namespace MobileAppMvvm.Tests
{
    /// <summary>
    /// An exception that reaches the main looper ends the app on Android: a test during which
    /// the looper printed one fails.
    /// </summary>
    public class NoMainThreadException : Xunit.Sdk.BeforeAfterTestAttribute
    {
        private int _firstLine;

        public override void Before(System.Reflection.MethodInfo methodUnderTest) => _firstLine = Screen.Lines.Count;

        public override void After(System.Reflection.MethodInfo methodUnderTest)
        {
            // The looper runs what the test left queued first, if the test started the app.
            if (Screen.Lines.Count > _firstLine)
                Host.Run(() => { });
            var exception = Screen.Lines.Skip(_firstLine).FirstOrDefault(l => l.StartsWith("unhandled exception on the main thread"));
            Assert.True(exception == null, exception);
        }
    }

    /// <summary>
    /// Starts the app as AndroidHost does, in an emptied sandbox beside the tests, and acts as a
    /// user on the main looper.
    /// </summary>
    public class AppDriver
    {
        public static readonly string Sandbox = Path.Combine(AppContext.BaseDirectory, "sandbox");

        public string Files => Path.Combine(Sandbox, "files");

        private static IDisposable _fourMagHost, _webHost;

        private int _firstLine;

        public FourMagServer.FourMagService Server { get; }
        public WebServices.WebServicesHost Web { get; }
        public int ServerPort { get; }

        /// <summary>Fresh server stand-ins on free loopback ports, then the app.</summary>
        public AppDriver()
        {
            _fourMagHost?.Dispose();
            _webHost?.Dispose();
            ServerPort = FreePort();
            var servers = Path.Combine(AppContext.BaseDirectory, "servers");
            if (Directory.Exists(servers))
                Directory.Delete(servers, true);
            var fourMag = FourMagServer.Program.Start(ServerPort, Path.Combine(servers, "fourmag"));
            _fourMagHost = fourMag.Host;
            Server = fourMag.Service;
            var webPort = FreePort();
            Web = new WebServices.WebServicesHost(webPort, Path.Combine(servers, "web"));
            Web.Start();
            _webHost = Web;
            Environment.SetEnvironmentVariable("MOBILEAPP_REST_URL", $"http://127.0.0.1:{webPort}/");

            _firstLine = Screen.Lines.Count;
            Host.Start(Sandbox);
        }

        /// <summary>Points the app at the server stand-in on the Server settings page of the login page.</summary>
        public void PointAtServer(int port)
        {
            Execute(PageModel<PageModels.LoginPageModel>().ServerSettings);
            var page = PageModel<PageModels.ServerSettingsPageModel>();
            Run(() =>
            {
                page.Settings.InternalServerAddress = "127.0.0.1";
                page.Settings.ExternalServerAddress = "127.0.0.1";
                page.Settings.ServerPort = port;
                page.Settings.Timeout = 5;
            });
            Execute(page.SaveSettings);
            Answer("Zapisano", "Ok");
            PageModel<PageModels.LoginPageModel>();
        }

        public void TypeLogin(string user, string password)
        {
            var page = PageModel<PageModels.LoginPageModel>();
            Run(() =>
            {
                page.Username = user;
                page.Password = password;
            });
            Execute(page.Login);
        }

        /// <summary>Points the app at the server and logs in as jan; the Start page opens.</summary>
        public PageModels.StartPageModel LogIn()
        {
            PointAtServer(ServerPort);
            TypeLogin("jan", "tajne1");
            return PageModel<PageModels.StartPageModel>();
        }

        /// <summary>Opens an item of the side menu.</summary>
        public void OpenFromSidebar(string item)
        {
            var sidebar = Run(() => (PageModels.SidebarPageModel)((MasterDetailPage)Application.Current.MainPage).Master.BindingContext);
            Execute(sidebar.NavigatePage, sidebar.Pages.Single(p => p.Text == item));
        }

        /// <summary>Changes and saves the synchronisation settings (Ustawienia -> Synchronizacja).</summary>
        public void ChangeSyncSettings(Action<PageModels.SynchronizationSettingsPageModel> change)
        {
            var line = Lines.Length;
            OpenFromSidebar("Ustawienia");
            Execute(Shows<PageModels.SettingsPageModel>("Ustawienia").ShowSynchronizationSettings);
            var page = PageModel<PageModels.SynchronizationSettingsPageModel>();
            WaitFor(() => Lines.Skip(line).Contains("loading hidden"), "the settings loaded");
            Run(() => change(page));
            Execute(page.SaveSettings);
            Answer("Zapisano", "Ok");
            PageModel<PageModels.SettingsPageModel>();
        }

        /// <summary>Synchronises articles and contractors from the Synchronisation page, then goes back.</summary>
        public void SyncArticlesAndContractors() => Synchronise(page => new[] { page.ArticlesClicked, page.ContractorsClicked });

        /// <summary>Runs the chosen buttons of the Synchronisation page, then goes back.</summary>
        public void Synchronise(Func<PageModels.SynchronizationPageModel, ICommand[]> buttons)
        {
            OpenFromSidebar("Synchronizacja");
            var page = Shows<PageModels.SynchronizationPageModel>("Synchronizacja");
            foreach (var command in buttons(page))
            {
                var line = Lines.Length;
                Execute(command);
                WaitFor(() => Lines.Skip(line).Any(l => l.Contains("Synchronizacja zakończona")), "the end of the synchronisation");
                Answer("Synchronizacja zakończona", "Ok");
                WaitFor(() => page.IsButtonEnabled, "the buttons enabled again");
            }
            Back();
        }

        /// <summary>Logs in, synchronises and opens the list of own documents of the type.</summary>
        public PageModels.DocumentListPageModel OpenDocumentList(CommonM.Models.DocumentType type, Action beforeList = null)
        {
            var start = LogIn();
            SyncArticlesAndContractors();
            beforeList?.Invoke();
            Execute(start.ShowDocuments);
            Execute(Shows<PageModels.DocumentsPageModel>("Dokumenty").ShowDocumentList, type);
            return PageModel<PageModels.DocumentListPageModel>();
        }

        /// <summary>Logs in, synchronises articles and orders, and opens the order list of the type.</summary>
        public PageModels.CompletionListPageModel OpenOrders(CommonM.Models.DocumentType type, Action<Models.AppSettings> settings = null)
        {
            var start = LogIn();
            if (settings != null)
                Run(() => { var s = FreshMvvm.FreshIOC.Container.Resolve<Models.AppSettings>(); settings(s); Helpers.ExtensionMethods.Save(s); });
            Synchronise(page => new[] { page.ArticlesClicked, page.OrdersClicked });
            Execute(start.ShowDocuments);
            Execute(Shows<PageModels.DocumentsPageModel>("Dokumenty").ShowCompletionDocuments);
            Execute(PageModel<PageModels.CompletionDocumentsPageModel>().ShowCompletionDocuments, type);
            var list = PageModel<PageModels.CompletionListPageModel>();
            WaitFor(() => list.Items.Count > 0, "the orders");
            return list;
        }

        public void StopServer() => _fourMagHost.Dispose();

        /// <summary>A fresh server stand-in on the same port.</summary>
        public FourMagServer.FourMagService RestartServer()
        {
            _fourMagHost.Dispose();
            var fourMag = FourMagServer.Program.Start(ServerPort, Path.Combine(AppContext.BaseDirectory, "servers", "fourmag2"));
            _fourMagHost = fourMag.Host;
            return fourMag.Service;
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Run(Action action) => Host.Run(action);

        public T Run<T>(Func<T> function) => Host.Run(function);

        /// <summary>The lines the renderer printed since the start.</summary>
        public string[] Lines => Screen.Lines.Skip(_firstLine).ToArray();

        public void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!Run(condition))
            {
                if (DateTime.Now > until)
                    throw new TimeoutException("Waited for " + what + "; screen:\n" + string.Join("\n", Lines.TakeLast(4)));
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

        /// <summary>Waits until the top popup is a T.</summary>
        public T Popup<T>() where T : Rg.Plugins.Popup.Pages.PopupPage
        {
            WaitFor(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.LastOrDefault() is T, "the popup " + typeof(T).Name);
            return (T)Run(() => Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Last());
        }

        public static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
            => ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Descendants(child)));

        /// <summary>Taps the button with this text on the page or popup.</summary>
        public void Click(Element page, string text)
            => Run(() => ((IButtonController)Descendants(page).OfType<Button>().Single(b => b.Text == text)).SendClicked());

        /// <summary>Types into the named entry or editor.</summary>
        public void Type(Element page, string name, string text) => Run(() => page.FindByName<InputView>(name).Text = text);

        /// <summary>Taps the toolbar item with this text on the current page.</summary>
        public void Toolbar(string text)
            => Run(() =>
            {
                var item = CurrentPage.ToolbarItems.Single(t => t.Text == text);
                item.Command.Execute(item.CommandParameter);
            });

        /// <summary>The back button of the navigation bar.</summary>
        public void Back() => Run(() => CurrentPage.Navigation.PopAsync());

        /// <summary>Waits until the page of T shows, then checks it printed its line.</summary>
        public T Shows<T>(string title) where T : class
        {
            var pageModel = PageModel<T>();
            WaitForLine("page shown: " + title);
            return pageModel;
        }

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
