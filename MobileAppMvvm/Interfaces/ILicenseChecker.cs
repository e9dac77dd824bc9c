/*
 * Contract for reading current and older device identifiers and decrypting text with a password.
 */
namespace MobileAppMvvm.Interfaces
{
    public interface ILicenseChecker
    {
        string GetDeviceId();
        string GetOldDeviceId();
        string Decrypt(string cipherText, string password);
    }
}
