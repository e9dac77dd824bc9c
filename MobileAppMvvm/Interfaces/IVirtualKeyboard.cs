/*
 * Contract for showing or hiding the on-screen keyboard on demand.
 */
namespace MobileAppMvvm.Interfaces
{
    public interface IVirtualKeyboard
    {
        void ShowKeyboard();
        void HideKeyboard();
    }
}
