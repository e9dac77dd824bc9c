/*
 * Checks the license when the start page appears, at most once per run of the app, because
 * App.AppDetails.isLicenseChecked is set after a successful check. A failed check plays a sound
 * and shows the exception message. Three commands push the documents, synchronization and article
 * list page models.
 */
using System;
using FreshMvvm;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Interfaces;
using MobileAppMvvm.Services.Concrete;
using Xamarin.Forms;

namespace MobileAppMvvm.PageModels
{
    public class StartPageModel : FreshBasePageModel
    {
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // The flag is set only after CheckLicense returns without throwing, so a failed check
            // is retried on the next appearance.
            if (App.AppDetails.isLicenseChecked) return;
            try
            {
                await LicenseService.CheckLicense();
                App.AppDetails.isLicenseChecked = true;
            }
            catch (Exception exception)
            {
                DependencyService.Get<IAudio>().PlaySound();
                // The alert shows the exception's own message, so its wording comes from whatever
                // CheckLicense throws.
                await CoreMethods.DisplayAlert("Błąd" , exception.Message,"ok");
            }

        }

        public Command ShowDocuments => new Command(async () =>
        {
            await CoreMethods.PushPageModel<DocumentsPageModel>();
        });

        public Command ShowSynchronization => new Command(async () =>
        {
            await CoreMethods.PushPageModel<SynchronizationPageModel>();
        });

        public Command ShowArticleList => new Command(async () =>
        {
            await CoreMethods.PushPageModel<ArticleListPageModel>(false,false,true);
        });
    }
}
