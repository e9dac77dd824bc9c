using MobileAppMvvm.Common;
using MobileAppMvvm.Common.Interfaces;
using MobileAppMvvm.DbRepository.Repo;
using MobileAppMvvm.Exceptions;
using MobileAppMvvm.Models;
using MobileAppMvvm.Pages.UserControls.ViewCells;
using MobileAppMvvm.Services;
using MobileAppMvvm.Services.ArticlePhotoService;
using MobileAppMvvm.Services.Article;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using MobileAppMvvm.Views;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleListPage : ContentPage
    {
        /// <summary>
        /// Sets no BindingContext; every binding, including rows reaching Page.BindingContext, uses
        /// the one the page is given.
        /// </summary>
        public ArticleListPage()
        {
            // Named elements like SearchInput stay null until this runs.
            InitializeComponent();
        }
    }
}
