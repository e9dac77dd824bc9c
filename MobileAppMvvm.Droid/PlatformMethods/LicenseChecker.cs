using Android.OS;
using Java.Security;
using System.Text;
using System.Text;
using MobileAppMvvm.Droid.PlatformMethods;
using MobileAppMvvm.Services.Concrete;
using System.Linq;
using Plugin.DeviceInfo;
using Java.Util;
using Android.Util;
using Javax.Crypto.Spec;
using System.Security.Cryptography;

[assembly: Xamarin.Forms.Dependency(typeof(MobileAppMvvm.Droid.PlatformMethods.LicenseChecker))]
namespace MobileAppMvvm.Droid.PlatformMethods
{
    public class LicenseChecker : MobileAppMvvm.Interfaces.ILicenseChecker
    {
        public string GetDeviceId()
        {
            string androidId = CrossDeviceInfo.Current.Id;
            MessageDigest _md5 = MessageDigest.GetInstance("MD5");
            _md5.Update(Encoding.UTF8.GetBytes(androidId));
            byte[] messageDigest = _md5.Digest();

            StringBuilder hashString = new StringBuilder();

            foreach (byte b in messageDigest)
            {
                hashString.Append(b.ToString("X2"));
            }

            string result = hashString.ToString();

            hashString = new StringBuilder();

            for (int i = 0; i < result.Length; i++)
            {
                if (i > 0 && i % 5 == 0)
                {
                    hashString.Append("-");
                }

                hashString.Append(result[i]);
            }

            //checksum
            long sum = 0;
            foreach (byte b in messageDigest)
            {
                int unsignedValue = b & 0xFF; 
                sum += unsignedValue;
            }
            int unsignedSum = (int)(sum % 255);
            hashString.Append(((byte)unsignedSum).ToString("X2"));

            result = hashString.ToString();

            return result;
        }

        public string GetOldDeviceId()
        {
            var androidId = Android.OS.Build.Brand + ";" +
                            Android.OS.Build.Model + ";" +
                            Android.OS.Build.Serial;

            MessageDigest _md5 = MessageDigest.GetInstance("MD5");
            _md5.Update(Encoding.UTF8.GetBytes(androidId));
            byte[] messageDigest = _md5.Digest();

            StringBuilder hashString = new StringBuilder();

            foreach (byte b in messageDigest)
            {
                hashString.Append(b.ToString("X2"));
            }

            string result = hashString.ToString();

            hashString = new StringBuilder();

            for (int i = 0; i < result.Length; i++)
            {
                if (i > 0 && i % 5 == 0)
                {
                    hashString.Append("-");
                }

                hashString.Append(result[i]);
            }

            //checksum
            long sum = 0;
            foreach (byte b in messageDigest)
            {
                int unsignedValue = b & 0xFF;
                sum += unsignedValue;
            }
            int unsignedSum = (int)(sum % 255);
            hashString.Append(((byte)unsignedSum).ToString("X2"));

            result = hashString.ToString();

            return result;
        }

        public string Decrypt(string cipherText, string password)
        {
            // Salt bytes must be at least 8 bytes.
            byte[] saltBytesExp = Encoding.UTF8.GetBytes("SALT_PLACEHOLDER");


            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase and salt value. The password will be created using
            // the specified hash algorithm. Password creation can be done in
            // several iterations.
            PasswordDeriveBytes password1 = new PasswordDeriveBytes(password, saltBytesExp);


            // Use the password to generate pseudo-random bytes for the encryption
            // key. Specify the size of the key in bytes (instead of bits).
            byte[] keyBytes = password1.GetBytes(256 / 8);

            // Use the password to generate pseudo-random bytes for the initialization
            // vector. Specify the size of the vector in bytes (instead of bits).
            byte[] initVectorBytes = password1.GetBytes(128 / 8);

            //http://stackoverflow.com/questions/4822570/i-get-javax-crypto-badpaddingexception-when-i-try-and-decrypt-a-string-in-java

            SecretKeySpec skey = new SecretKeySpec(keyBytes, "AES");

            //get a Cipher object
            var cipher = Javax.Crypto.Cipher.GetInstance("AES/CBC/PKCS5Padding");

            IvParameterSpec ivParameterSpec = new IvParameterSpec(initVectorBytes);

            cipher.Init(Javax.Crypto.CipherMode.DecryptMode, skey, ivParameterSpec);

                var decodedBytes = Android.Util.Base64.Decode(cipherText, Base64Flags.Default);

            // Decrypt the encoded text
            byte[] plain = cipher.DoFinal(decodedBytes);
            string plainText = Encoding.Unicode.GetString(plain);
            return plainText;
        }
    }
}
