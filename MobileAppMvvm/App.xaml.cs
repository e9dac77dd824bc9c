/*
 * Builds the application: creates the shared AppDetails, fills the FreshMvvm container with
 * settings, REST and data services, the database contexts and the mapper, then builds two named
 * navigation containers and starts on the login one. Registration must come before the page models
 * are resolved, because FreshPageModelResolver creates them through the container and injects
 * these services into their constructors.
 */
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using AutoMapper;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.DAL;
using MobileAppMvvm.Models;
using MobileAppMvvm.PageModels;
using MobileAppMvvm.Services.Concrete;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;
using Xamarin.Forms;

namespace MobileAppMvvm
{
    public partial class App : Application
    {
        /// <summary>
        /// Shared demo and licence state, reachable as App.AppDetails; each new App replaces it.
        /// </summary>
        public static AppDetails AppDetails { get; private set; }

        public App()
        {
            AppDetails = new AppDetails();
            InitializeComponent();
            RegisterServices();

            // A FreshMvvm container registers itself in FreshIOC under its name when built, so it
            // needs no variable; MainPage is looked up by that name below.
            new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<LoginPageModel>(), "loginNavigation");
            new FreshMasterDetailNavigationContainer(
                FreshPageModelResolver.ResolvePageModel<SidebarPageModel>(),
                FreshPageModelResolver.ResolvePageModel<StartPageModel>(),
                "mainNavigation");
            // Start on the login stack; the "mainNavigation" master-detail container is registered
            // but not shown yet.
            MainPage = (Page)FreshIOC.Container.Resolve<IFreshNavigationService>("loginNavigation");
        }

        private static void RegisterServices()
        {
            var container = FreshIOC.Container;
            var settings = new AppSettings();
            container.Register(settings);
            container.Register<ISettingsService>(new SettingsService(settings));
            container.Register(UserDialogs.Instance);
            var clientService = new ClientService(container.Resolve<ISettingsService>());
            // One ClientService instance serves both its own type and IClientService.
            container.Register(clientService);
            container.Register<IClientService>(clientService);
            container.Register<IRestService>(new RestService(settings));
            container.Register<IDataService>(new DataService());
            container.Register(CreateMapper());
            // Registered as instances, so every service resolving a context gets the same one per
            // database file.
            container.Register(new ArticlesContext());
            container.Register(new ContractorsContext());
            container.Register(new OrdersContext());
            container.Register(new DocumentsContext());
            // Resolving the concrete type builds it by constructor injection from the
            // registrations above, so they must come first; that one instance then serves the
            // interface.
            container.Register<IArticleService>(container.Resolve<ArticleService>());
            container.Register<IContractorService>(container.Resolve<ContractorService>());
            container.Register<IDocumentService>(container.Resolve<DocumentService>());
            container.Register<IOrderService>(container.Resolve<OrderService>());
        }

        /// <summary>The maps the page models and services ask AutoMapper for.</summary>
        private static IMapper CreateMapper()
        {
            var configuration = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Document, DocumentViewModel>().ReverseMap();
                cfg.CreateMap<DocumentItem, DocumentItemViewModel>();
                // An article edit fills only the edited members: the stored row keeps those the
                // edit leaves empty (null, or a zero amount). The key is no amount, so the edited
                // row still replaces the stored one.
                cfg.CreateMap<Article, Article>()
                    .ForAllMembers(member => member.Condition((source, destination, value) => value != null && !Equals(value, 0m)));
            });
            return configuration.CreateMapper();
        }
    }
}
