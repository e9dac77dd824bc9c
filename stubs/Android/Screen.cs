// Stand-in for the Android renderer: nothing is drawn. Each page shown, alert, action sheet,
// toast and loading dialog is printed as one line; open dialogs wait in Screen.Dialogs, where a
// driver reads them and answers by button text. Pages are told they appear and disappear as
// Android's renderers tell them, and the root page's navigation stack is kept as Android does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class Dialog
    {
        private readonly Action<string> _answer;

        internal Dialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            _answer = answer;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>Taps the button with this text.</summary>
        public void Answer(string button)
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException("The " + Kind + " '" + Title + "' has no button " + button + "; it has " + string.Join(", ", Buttons));
            lock (Screen.Sync)
                Screen.OpenDialogs.Remove(this);
            Screen.Print(Kind + " answered: " + button);
            _answer(button);
        }

        public override string ToString() => Kind + ": " + Title + ": " + Message + " [" + string.Join(" | ", Buttons) + "]";
    }

    public static class Screen
    {
        internal static readonly object Sync = new object();
        internal static readonly List<Dialog> OpenDialogs = new List<Dialog>();
        private static readonly List<string> _lines = new List<string>();
        private static readonly ConditionalWeakTable<NavigationPage, object> _watched = new ConditionalWeakTable<NavigationPage, object>();

        /// <summary>Every line printed so far.</summary>
        public static IReadOnlyList<string> Lines { get { lock (Sync) return _lines.ToList(); } }

        /// <summary>The dialogs open now, oldest first.</summary>
        public static IReadOnlyList<Dialog> Dialogs { get { lock (Sync) return OpenDialogs.ToList(); } }

        /// <summary>The text of the loading dialog shown now, or null.</summary>
        public static string Loading { get; private set; }

        public static void Print(string line)
        {
            lock (Sync)
                _lines.Add(line);
            Console.WriteLine(line);
        }

        internal static void ShowToast(string text) => Print("toast: " + text);

        private static void Open(Dialog dialog)
        {
            lock (Sync)
                OpenDialogs.Add(dialog);
            Print(dialog.ToString());
        }

        private static Application _attached;

        internal static void Attach(Application application)
        {
            if (_attached != null)
            {
                // The previous activity is gone: its pages disappear, as Android tells them.
                if (_attached.MainPage != null)
                    Disappear(_attached.MainPage);
                MessagingCenter.Unsubscribe<Page, AlertArguments>(_attached, Page.AlertSignalName);
                MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(_attached, Page.ActionSheetSignalName);
                MessagingCenter.Unsubscribe<object, string>(_attached, "Acr.UserDialogs.ShowLoading");
                MessagingCenter.Unsubscribe<object>(_attached, "Acr.UserDialogs.HideLoading");
            }
            _attached = application;
            lock (Sync)
                OpenDialogs.Clear();
            Loading = null;
            MessagingCenter.Subscribe<Page, AlertArguments>(application, Page.AlertSignalName, (page, args) =>
                Open(new Dialog("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }, b => args.SetResult(b == args.Accept && args.Accept != null))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(application, Page.ActionSheetSignalName, (page, args) =>
                Open(new Dialog("action sheet", args.Title, null, new[] { args.Cancel, args.Destruction }.Concat(args.Buttons ?? Enumerable.Empty<string>()), b => args.SetResult(b))));
            MessagingCenter.Subscribe<object, string>(application, "Acr.UserDialogs.ShowLoading", (sender, title) =>
            {
                Loading = title ?? "";
                Print("loading: " + title);
            });
            MessagingCenter.Subscribe<object>(application, "Acr.UserDialogs.HideLoading", sender =>
            {
                if (Loading != null)
                    Print("loading hidden");
                Loading = null;
            });

            Page shown = null;
            void ShowRoot()
            {
                if (shown != null)
                    Disappear(shown);
                shown = application.MainPage;
                if (shown == null)
                    return;
                if (shown.Navigation is NavigationProxy proxy && !(shown is NavigationPage))
                    proxy.Inner = new RootNavigation(shown);
                Appear(shown);
            }
            application.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    ShowRoot();
            };
            ShowRoot();
        }

        private static Page Visible(Page page)
            => page switch
            {
                NavigationPage navigation => Visible(navigation.CurrentPage),
                MasterDetailPage masterDetail => Visible(masterDetail.Detail),
                _ => page
            };

        private static string Describe(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title + " (" + page.GetType().Name + ")";

        private static readonly System.Reflection.PropertyInfo PlatformEnabled =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

        /// <summary>
        /// What a renderer does when it takes a page: the page may now show its alerts, and its
        /// elements answer focus requests.
        /// </summary>
        public static void Render(Page page)
        {
            if (page == null)
                return;
            if (!(bool)PlatformEnabled.GetValue(page))
                PlatformEnabled.SetValue(page, true);
            page.DescendantAdded -= OnDescendantAdded;
            page.DescendantAdded += OnDescendantAdded;
            foreach (var element in page.Descendants())
                AnswerFocus(element);
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e) => AnswerFocus(e.Element);

        private static void AnswerFocus(Element element)
        {
            if (!(element is VisualElement visual))
                return;
            visual.FocusChangeRequested -= OnFocusChangeRequested;
            visual.FocusChangeRequested += OnFocusChangeRequested;
        }

        private static VisualElement _focused;

        /// <summary>As Android: one element has the focus; the one that takes it runs its Focused event.</summary>
        private static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var element = (VisualElement)sender;
            if (args.Focus && _focused != null && _focused != element)
                _focused.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            element.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
            _focused = args.Focus ? element : null;
            args.Result = true;
        }

        private static void Appear(Page page)
        {
            Render(page);
            Watch(page);
            if (page is MasterDetailPage masterDetail)
            {
                Render(masterDetail.Master);
                masterDetail.Master.SendAppearing();
                Appear(masterDetail.Detail);
                return;
            }
            if (page is NavigationPage navigation)
                Render(navigation.CurrentPage);
            page.SendAppearing();
            Print("page shown: " + Describe(Visible(page)));
        }

        private static void Disappear(Page page)
        {
            if (page is MasterDetailPage masterDetail)
            {
                masterDetail.Master.SendDisappearing();
                Disappear(masterDetail.Detail);
                return;
            }
            page.SendDisappearing();
        }

        private static void Watch(Page page)
        {
            if (page is MasterDetailPage masterDetail)
            {
                Watch(masterDetail.Detail);
                return;
            }
            if (!(page is NavigationPage navigation) || _watched.TryGetValue(navigation, out _))
                return;
            _watched.Add(navigation, null);
            navigation.Pushed += (s, e) =>
            {
                var stack = navigation.Navigation.NavigationStack;
                if (stack.Count > 1)
                    stack[stack.Count - 2].SendDisappearing();
                Render(e.Page);
                e.Page.SendAppearing();
                Print("page shown: " + Describe(e.Page));
            };
            navigation.Popped += (s, e) => Reappear(navigation, e.Page);
            navigation.PoppedToRoot += (s, e) => Reappear(navigation, null);
        }

        private static void Reappear(NavigationPage navigation, Page popped)
        {
            popped?.SendDisappearing();
            navigation.CurrentPage.SendAppearing();
            Print("page shown: " + Describe(navigation.CurrentPage));
        }

        /// <summary>The navigation of a root page that is not a NavigationPage: its stack is that page.</summary>
        private class RootNavigation : INavigation
        {
            private readonly Page _root;
            private readonly List<Page> _modal = new List<Page>();

            public RootNavigation(Page root) => _root = root;

            public IReadOnlyList<Page> NavigationStack => new List<Page> { _root };
            public IReadOnlyList<Page> ModalStack => _modal.ToList();

            public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException("Use a NavigationPage");
            public Task<Page> PopAsync() => throw new InvalidOperationException("Use a NavigationPage");
            public Task<Page> PopAsync(bool animated) => PopAsync();
            public Task PopToRootAsync() => throw new InvalidOperationException("Use a NavigationPage");
            public Task PopToRootAsync(bool animated) => PopToRootAsync();
            public Task PushAsync(Page page) => throw new InvalidOperationException("Use a NavigationPage");
            public Task PushAsync(Page page, bool animated) => PushAsync(page);
            public void RemovePage(Page page) => throw new InvalidOperationException("Use a NavigationPage");

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                _modal.Add(page);
                Appear(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = _modal.Last();
                _modal.Remove(page);
                Disappear(page);
                return Task.FromResult(page);
            }
        }
    }
}
