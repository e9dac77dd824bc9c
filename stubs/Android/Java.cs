// Stand-in for the Java APIs of Mono.Android that the app calls; MD5, AES and Base64 are handed
// on to .NET.
using System;
using System.Security.Cryptography;

namespace Java.Util
{
    public class UUID
    {
        private readonly Guid _value;

        private UUID(Guid value) => _value = value;

        public static UUID FromString(string text) => new UUID(Guid.Parse(text));

        public override string ToString() => _value.ToString();
    }
}

namespace Java.Security
{
    public class MessageDigest
    {
        private readonly IncrementalHash _hash;

        private MessageDigest(IncrementalHash hash) => _hash = hash;

        /// <summary>"MD5" only: the one digest the app asks for.</summary>
        public static MessageDigest GetInstance(string algorithm)
            => algorithm.ToUpperInvariant() == "MD5"
                ? new MessageDigest(IncrementalHash.CreateHash(HashAlgorithmName.MD5))
                : throw new ArgumentException("No such algorithm: " + algorithm);

        public void Update(byte[] input) => _hash.AppendData(input);

        public byte[] Digest() => _hash.GetHashAndReset();
    }

    public interface IKey
    {
        byte[] GetEncoded();
    }
}

namespace Javax.Crypto
{
    public enum CipherMode { EncryptMode = 1, DecryptMode = 2 }

    /// <summary>"AES/CBC/PKCS5Padding" only: the one transformation the app asks for.</summary>
    public class Cipher
    {
        private CipherMode _mode;
        private byte[] _key;
        private byte[] _iv;

        public static Cipher GetInstance(string transformation)
        {
            // Java throws NoSuchAlgorithmException for an unknown transformation; this stub throws
            // ArgumentException and knows only one transformation.
            if (!string.Equals(transformation, "AES/CBC/PKCS5Padding", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("No such transformation: " + transformation);
            return new Cipher();
        }

        public void Init(CipherMode mode, Java.Security.IKey key, Spec.IvParameterSpec parameters)
        {
            _mode = mode;
            _key = key.GetEncoded();
            _iv = parameters.GetIV();
        }

        public byte[] DoFinal(byte[] input)
        {
            // Unlike javax.crypto.Cipher, which also encrypts, only decrypt mode works here.
            if (_mode != CipherMode.DecryptMode)
                throw new NotSupportedException("The app only decrypts");
            using var aes = Aes.Create();
            aes.Key = _key;
            return aes.DecryptCbc(input, _iv, PaddingMode.PKCS7);
        }
    }
}

namespace Javax.Crypto.Spec
{
    public class SecretKeySpec : Java.Security.IKey
    {
        private readonly byte[] _key;

        public SecretKeySpec(byte[] key, string algorithm)
        {
            _key = (byte[])key.Clone();
            Algorithm = algorithm;
        }

        public string Algorithm { get; }

        public byte[] GetEncoded() => (byte[])_key.Clone();
    }

    public class IvParameterSpec
    {
        private readonly byte[] _iv;

        public IvParameterSpec(byte[] iv) => _iv = (byte[])iv.Clone();

        public byte[] GetIV() => (byte[])_iv.Clone();
    }
}

namespace Android.Util
{
    public enum Base64Flags { Default = 0 }

    public static class Base64
    {
        /// <summary>
        /// The flags are ignored; Android's Base64 also has other flags, such as URL_SAFE, that
        /// change the alphabet.
        /// </summary>
        public static byte[] Decode(string text, Base64Flags flags) => Convert.FromBase64String(text);
    }
}
