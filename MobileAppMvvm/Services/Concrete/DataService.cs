/*
 * Answers display and list-behaviour questions from a privately constructed AppSettings instance.
 * Each getter calls Read first, so it returns the stored value rather than one cached at
 * construction.
 */
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;

namespace MobileAppMvvm.Services.Concrete
{
    public class DataService : IDataService
    {
        private readonly AppSettings _appSettings;
        public DataService()
        {
            // This service creates its own settings instance rather than receiving the shared one,
            // so it depends only on what has been saved and read back.
            _appSettings = new AppSettings();
        }

        public bool IsShowDetailsEnabled()
        {
            _appSettings.Read();
            return _appSettings.ShowDetails;
        }

        public bool IsArticlesListVisible()
        {
            _appSettings.Read();
            return _appSettings.ArticlesListVisible;
        }

        public bool IsArticleAddedAtTheTop()
        {
            _appSettings.Read();
            return _appSettings.AddArticleAtTheTop;
        }

        public bool IsSumArticlesToOnePosition()
        {
            _appSettings.Read();
            return _appSettings.SumArticlesToOnePosition;
        }

        public bool IsShowVirtualKeyboardEnabled()
        {
            _appSettings.Read();
            return _appSettings.ShowVirtualKeyboard;
        }
    }
}
