/*
 * Empty page model that adds nothing to FreshBasePageModel.
 */
using FreshMvvm;

namespace MobileAppMvvm.PageModels
{
    public class MainPageModel : FreshBasePageModel
    {
    }
}
