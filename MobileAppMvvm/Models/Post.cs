/*
 * Plain data holder with three lowercase string properties: title, content and category.
 */
namespace MobileAppMvvm.Models
{
    public class Post
    {
        public string title { get; set; }

        public string content { get; set; }

        public string category { get; set; }
    }
}
