// Stand-in for the maker's KPMCryptography library, written from its callers only
// (LoginViewModel, HttpRequestService). Both members are one-way encodings (SHA-256, lower-case
// hex); nothing is decoded and no credentials are held. The connector stand-in applies the same
// functions to check what the app sends.
using System;
using System.Security.Cryptography;
using System.Text;

namespace KPMCryptography
{
    public static class Cryptography
    {
        /// <summary>The form of a staff password that /api/StaffForLogin delivers and the app compares.</summary>
        public static string EncryptLoginPassword(string password) => Sha256Hex("login:" + (password ?? string.Empty));

        /// <summary>The /Token user name or password derived from the connector address as the app holds it.</summary>
        public static string EncryptTokenUserCredentials(string baseAddress, EncryptionType type) => Sha256Hex(type + ":" + (baseAddress ?? string.Empty));

        static string Sha256Hex(string text) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
