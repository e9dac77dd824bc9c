/*
 * Code-behind for a full-image page that stores its XAML image control in a static field, so
 * ShowFullImage can set that control's source.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleImagePage : ContentPage
    {
        public static Image Image;
        public ArticleImagePage()
        {
            InitializeComponent();
            Image = ImageBTN;
        }

        /// <summary>
        /// Call only after an ArticleImagePage has been constructed, since Image is assigned only
        /// in the constructor; it targets the most recently created page.
        /// </summary>
        public static void ShowFullImage(ImageSource source)
        {
            Image.Source = source;
        }
    }
}
