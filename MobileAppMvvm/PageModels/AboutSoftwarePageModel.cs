/*
 * Page model whose command opens the URL string given as its parameter through the device's URI
 * handler.
 */
using System;
namespace MobileAppMvvm.PageModels
{
	public class AboutSoftwarePageModel : FreshMvvm.FreshBasePageModel
    {
        
        public AboutSoftwarePageModel()
        {
        }
        public Xamarin.Forms.Command<string> NavigateToUri => new Xamarin.Forms.Command<string>((string url) =>
        {
            // The Uri constructor throws on a null or malformed string.
            Xamarin.Forms.Device.OpenUri(new Uri(url));
        });
    }
}
