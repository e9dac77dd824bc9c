// Stand-in for FreshMvvm's navigation containers: a NavigationPage and a master-detail page,
// each registered in FreshIOC under its name.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FreshMvvm
{
    public interface IFreshNavigationService
    {
        string NavigationServiceName { get; }
        Task PushPage(Page page, bool modal = false, bool animate = true);
        Task PopPage(bool modal = false, bool animate = true);
    }

    public class FreshNavigationContainer : NavigationPage, IFreshNavigationService
    {
        public const string DefaultName = "DefaultNavigationServiceName";

        public FreshNavigationContainer(Page page, string navigationServiceName = DefaultName) : base(page)
        {
            NavigationServiceName = navigationServiceName;
            NameRoot(page, navigationServiceName);
            FreshIOC.Container.Register<IFreshNavigationService>(this, navigationServiceName);
        }

        internal static void NameRoot(Page page, string navigationServiceName)
        {
            if (page.BindingContext is FreshBasePageModel pageModel)
                pageModel.CurrentNavigationServiceName = navigationServiceName;
        }

        public string NavigationServiceName { get; }

        public Task PushPage(Page page, bool modal = false, bool animate = true)
            => modal ? Navigation.PushModalAsync(new NavigationPage(page), animate) : Navigation.PushAsync(page, animate);

        public Task PopPage(bool modal = false, bool animate = true)
            => modal ? Navigation.PopModalAsync(animate) : Navigation.PopAsync(animate);
    }

    public class FreshMasterDetailNavigationContainer : MasterDetailPage, IFreshNavigationService
    {
        public FreshMasterDetailNavigationContainer(Page master, Page detail, string navigationServiceName)
        {
            NavigationServiceName = navigationServiceName;
            Master = master;
            Detail = detail is NavigationPage ? detail : new NavigationPage(detail);
            FreshNavigationContainer.NameRoot(master, navigationServiceName);
            FreshNavigationContainer.NameRoot(detail, navigationServiceName);
            FreshIOC.Container.Register<IFreshNavigationService>(this, navigationServiceName);
        }

        public string NavigationServiceName { get; }

        public Task PushPage(Page page, bool modal = false, bool animate = true)
        {
            IsPresented = false;
            return modal ? Navigation.PushModalAsync(new NavigationPage(page), animate) : Detail.Navigation.PushAsync(page, animate);
        }

        public Task PopPage(bool modal = false, bool animate = true)
            => modal ? Navigation.PopModalAsync(animate) : Detail.Navigation.PopAsync(animate);
    }
}
