/*
 * Contract exposing five boolean settings for display and article entry.
 */
namespace MobileAppMvvm.Services.Interfaces
{
    public interface IDataService
    {
        bool IsShowDetailsEnabled();
        bool IsShowVirtualKeyboardEnabled();
        bool IsArticlesListVisible();
        bool IsArticleAddedAtTheTop();
        bool IsSumArticlesToOnePosition();
    }
}
