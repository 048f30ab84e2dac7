/*
 * Hashes strings with MD5 through the Windows Runtime crypto APIs, returning either Base64 or hex
 * text of the same 16-byte digest.
 */
using Windows.Security.Cryptography;
using Windows.Security.Cryptography.Core;
using Windows.Storage.Streams;

namespace DaltaNia.Utilities
{
    internal static class SecurityHelper
    {
        /// <summary>
        /// md5
        /// </summary>
        /// <param name="value">string</param>
        /// <returns>md5</returns>
        public static string Md5Hash(this string value)
        {
            // The input is UTF-8 encoded first, so non-ASCII text is hashed by its UTF-8 bytes.
            // The Base64 form of a 16-byte digest is always 24 characters ending in "==".
            var bufferValue = CryptographicBuffer.ConvertStringToBinary(value, BinaryStringEncoding.Utf8);
            var hashAlgorithm = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);
            var digest = hashAlgorithm.HashData(bufferValue);
            return CryptographicBuffer.EncodeToBase64String(digest);
        }

        /// <summary>
        /// md5
        /// </summary>
        /// <param name="value">string</param>
        /// <returns>md5</returns>
        public static string Md5(this string value)
        {
            var objAlgProv = HashAlgorithmProvider.OpenAlgorithm(HashAlgorithmNames.Md5);
            var objHash = objAlgProv.CreateHash();
            objHash.Append(CryptographicBuffer.ConvertStringToBinary(value, BinaryStringEncoding.Utf8));
            var bufferHash = objHash.GetValueAndReset();
            // This is the hex form of the same digest, 32 characters long, so Md5 and Md5Hash
            // results for one input cannot be compared as strings.
            return CryptographicBuffer.EncodeToHexString(bufferHash);
        }
    }
}
