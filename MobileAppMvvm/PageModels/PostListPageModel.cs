/*
 * Loads blog posts from the REST service when the page model is initialized and exposes them as
 * Posts for binding. Init awaits GetPosts, which fetches the posts on a background task. If
 * fetching fails, an error alert shows the exception message.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class PostListPageModel : FreshBasePageModel
    {
        private IEnumerable<Post> _posts;
        private readonly IRestService _restService;

        public IEnumerable<Post> Posts
        {
            get
            {
                return _posts;
            }
            set
            {
                if (object.Equals(_posts, value)) return;

                _posts = value;

                RaisePropertyChanged(nameof(Posts));
            }
        }

        public PostListPageModel(IRestService restService)
        {
            _restService = restService;
        }

        /// <summary>
        /// Because Init is async void, it returns to FreshMvvm before the posts arrive. The list
        /// fills in later through the Posts change notification.
        /// </summary>
        public override async void Init(object initData)
        {
            base.Init(initData);

            await GetPosts();
        }

        private async Task GetPosts()
        {
            try
            {
                    // Exceptions from GetBlogPost pass through both awaits and reach the catch
                    // below.
                    await Task.Run(async () =>
                    {
                        Posts = await _restService.GetBlogPost();
                    });
                
            }
            catch (System.Exception exception)
            {
                await CoreMethods.DisplayAlert("Błąd", exception.Message, "Ok");
            }
        }
    }
}
