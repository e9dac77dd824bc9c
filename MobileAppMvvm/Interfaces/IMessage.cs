/*
 * Contract for showing a short toast message with the given text.
 */
namespace MobileAppMvvm.Interfaces
{
    public interface IMessage
    {
        void MakeToast(string message);
    }
}
