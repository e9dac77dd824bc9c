// Stand-in for FreshMvvm's CoreMethods: navigation between page models through the named
// navigation containers, and the alerts of the current page.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IPageModelCoreMethods
    {
        Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel;
        Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel;
        Task PopPageModel(bool modal = false, bool animate = true);
        Task PopPageModel(object data, bool modal = false, bool animate = true);
        Task DisplayAlert(string title, string message, string cancel);
        Task<bool> DisplayAlert(string title, string message, string accept, string cancel);
        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons);
        void SwitchOutRootNavigation(string navigationServiceName);
    }

    public class PageModelCoreMethods : IPageModelCoreMethods
    {
        private readonly Page _page;
        private readonly FreshBasePageModel _pageModel;

        public PageModelCoreMethods(Page page, FreshBasePageModel pageModel)
        {
            _page = page;
            _pageModel = pageModel;
        }

        private IFreshNavigationService Navigation
            => FreshIOC.Container.Resolve<IFreshNavigationService>(_pageModel.CurrentNavigationServiceName);

        public Task PushPageModel<T>(bool animate = true) where T : FreshBasePageModel
            => PushPageModel<T>(null, false, animate);

        public async Task PushPageModel<T>(object data, bool modal = false, bool animate = true) where T : FreshBasePageModel
        {
            var page = FreshPageModelResolver.ResolvePageModel(typeof(T), data, _pageModel, _pageModel.CurrentNavigationServiceName);
            await Navigation.PushPage(page, modal, animate);
        }

        public Task PopPageModel(bool modal = false, bool animate = true) => Navigation.PopPage(modal, animate);

        public async Task PopPageModel(object data, bool modal = false, bool animate = true)
        {
            _pageModel.PreviousPageModel?.ReverseInit(data);
            await Navigation.PopPage(modal, animate);
        }

        public Task DisplayAlert(string title, string message, string cancel) => _page.DisplayAlert(title, message, cancel);

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => _page.DisplayAlert(title, message, accept, cancel);

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
            => _page.DisplayActionSheet(title, cancel, destruction, buttons);

        /// <summary>
        /// A service that is not a Page fails here with the cast's InvalidCastException, whereas
        /// FreshMvvm checks the type and throws its own exception.
        /// </summary>
        public void SwitchOutRootNavigation(string navigationServiceName)
            => Application.Current.MainPage = (Page)FreshIOC.Container.Resolve<IFreshNavigationService>(navigationServiceName);
    }
}
