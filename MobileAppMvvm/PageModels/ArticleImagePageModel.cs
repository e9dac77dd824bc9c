/*
 * Fetches an article's image bytes from the client service and shows them in ArticleImagePage.
 * Init accepts a document item, whose article symbol is used, or a bare symbol string, creates the
 * image control and then loads; any other initData loads nothing.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Acr.UserDialogs;
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Pages;
using MobileAppMvvm.Services.Interfaces;
using MobileAppMvvm.ViewModel;

using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class ArticleImagePageModel : FreshBasePageModel
    {
        /// <summary>
        /// When set, it takes precedence over _articleSymbol in LoadImage.
        /// </summary>
        private DocumentItemViewModel _docItem;
        /// <summary>
        /// LoadImage assigns its Source, so it must exist first; Init creates it in both branches
        /// before calling LoadImage.
        /// </summary>
        public Image ImageBTN;
        private string _articleSymbol;
        private readonly IUserDialogs _userDialogs;
        private readonly IClientService _clientService;

        /// <summary>
        /// Stays null when no symbol is known or the service returns no image, and then nothing is
        /// displayed.
        /// </summary>
        public byte[] image;

        public ArticleImagePageModel(IUserDialogs userDialogs, IClientService clientService)
        {
            _userDialogs = userDialogs;
            _clientService = clientService;
        }

        public override async void Init(object initData)
        {
            base.Init(initData);

            if (initData is DocumentItemViewModel documentItemViewModel)
            {
                ImageBTN = new Image();
                _docItem = documentItemViewModel;
                await LoadImage();
            } else if ( initData is string symbol)
            {
                ImageBTN = new Image();
                _articleSymbol = symbol;
                await LoadImage();
            }
        }

        public async Task LoadImage()
        {
            try
            {
                _userDialogs.ShowLoading("Ładowanie");

                if (_docItem != null)
                {
                    // getItemImage is a synchronous call, made while the loading indicator is
                    // shown.
                    image = _clientService.getItemImage(_docItem.Article.Symbol);
                } else if (!String.IsNullOrEmpty(_articleSymbol)) {
                    image = _clientService.getItemImage(_articleSymbol);
                }

                if (image != null)
                {
                    // The factory opens a new MemoryStream over the same bytes each time the
                    // source is read.
                    ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(image));
                    ImageBTN.Source = imageSource;
                    ArticleImagePage.ShowFullImage(imageSource);
                }

                if (image != null)
                {
                    ImageSource imageSource = ImageSource.FromStream(() => new MemoryStream(image));
                    ImageBTN.Source = imageSource;
                    ArticleImagePage.ShowFullImage(imageSource);
                }
            }
            catch (Exception p)
            {
                _userDialogs.HideLoading();
                DependencyService.Get<IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", p.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }
    }
}
