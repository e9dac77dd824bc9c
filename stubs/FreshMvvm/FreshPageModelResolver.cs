// Stand-in for FreshMvvm's page resolution: XPageModel is shown on the page XPage of the
// MobileAppMvvm.Pages namespace; both are built through FreshIOC.
using System;
using Xamarin.Forms;

namespace FreshMvvm
{
    public static class FreshPageModelResolver
    {
        public static Page ResolvePageModel<T>(object initData = null) where T : FreshBasePageModel
            => ResolvePageModel(typeof(T), initData, null);

        internal static Page ResolvePageModel(Type pageModelType, object initData, FreshBasePageModel previous, string navigationName = null)
        {
            var pageModel = (FreshBasePageModel)FreshIOC.Container.Resolve(pageModelType);
            // Drops the last five characters of the type name, so LoginPageModel gives LoginPage;
            // unlike FreshMvvm's mapper, a name ending in ViewModel is not mapped to a Page.
            var pageName = pageModelType.Name.Substring(0, pageModelType.Name.Length - "Model".Length);
            var pageType = pageModelType.Assembly.GetType(pageModelType.Namespace.Replace("PageModels", "Pages") + "." + pageName)
                ?? throw new InvalidOperationException("No page " + pageName + " for " + pageModelType.Name);
            var page = (Page)FreshIOC.Container.Resolve(pageType);
            pageModel.PreviousPageModel = previous;
            if (navigationName != null)
                pageModel.CurrentNavigationServiceName = navigationName;
            pageModel.WirePage(page);
            pageModel.CoreMethods = new PageModelCoreMethods(page, pageModel);
            pageModel.Init(initData);
            page.BindingContext = pageModel;
            return page;
        }
    }
}
