/*
 * Converts passwords between SecureString, plain string and Base64 text protected with Windows
 * DPAPI for the current user, using a fixed extra entropy. EncryptString unwraps the SecureString,
 * encodes it as UTF-16 and protects it. The decrypt methods reverse these steps and return an
 * empty value instead of throwing. Data protected under one Windows user cannot be read under
 * another.
 */
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography;
using System;

namespace HelloDoor
{
    class encryptPassword
    {
        /// <summary>
        /// Decryption must pass the same entropy bytes as encryption. Changing this value makes
        /// stored values unreadable, and the decrypt methods then return empty results.
        /// </summary>
        private static byte[] entropy = Encoding.Unicode.GetBytes("salt yo");

        public static string EncryptString(SecureString input)
        {
            return Convert.ToBase64String(
                ProtectedData.Protect(
                    Encoding.Unicode.GetBytes(ToInsecureString(input)),
                    entropy,
                    DataProtectionScope.CurrentUser));
        }

        public static SecureString DecryptToSecureString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.CurrentUser);
                return ToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // On failure this returns an empty writable SecureString, which is not made
                // read-only like ToSecureString's result.
                return new SecureString();
            }
        }

        public static string DecryptToString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    DataProtectionScope.CurrentUser);
                return Encoding.Unicode.GetString(decryptedData);
            }
            catch
            {
                // Any failure, including bad Base64 or a different user, gives an empty string.
                return string.Empty;
            }

        }

        public static SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            // The result is made read-only so callers cannot append to it.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // The unmanaged BSTR copy is zeroed before it is freed, even if the conversion
                // throws. The returned value is an ordinary managed string.
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
    }
}
