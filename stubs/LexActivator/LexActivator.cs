// Stand-in for Cryptlex's LexActivator, the client of a licence server, which no registry here
// serves. It keeps what it is told and always refuses: no licence is ever genuine or activated,
// and no licence metadata is given. No key, setting or date makes it pass.
using System;
using System.Collections.Generic;

namespace Cryptlex
{
    public static class LexActivator
    {
        /// <summary>
        /// The status that every check and activation answers: the licence is not activated.
        /// </summary>
        public const int NotActivated = 1;

        public enum PermissionFlags
        {
            LA_USER = 1
        }

        private static string productFile;
        private static string productId;
        private static string licenseKey;
        private static readonly Dictionary<string, string> activationMetadata = new Dictionary<string, string>();

        public static void SetProductFile(string filePath)
        {
            productFile = filePath;
        }

        public static void SetProductId(string id, PermissionFlags flags)
        {
            productId = id;
        }

        public static void SetLicenseKey(string key)
        {
            licenseKey = key;
        }

        public static void SetActivationMetadata(string key, string value)
        {
            activationMetadata[key] = value;
        }

        public static string GetLicenseKey()
        {
            if (licenseKey == null)
                throw new LexActivatorException("No licence key is set for product " + productId + ".");
            return licenseKey;
        }

        public static int IsLicenseGenuine()
        {
            return NotActivated;
        }

        public static int ActivateLicense()
        {
            return NotActivated;
        }

        public static string GetLicenseMetadata(string key)
        {
            throw new LexActivatorException("No licence is activated, so there is no metadata " + key + ".");
        }
    }

    public class LexActivatorException : Exception
    {
        public LexActivatorException(string message) : base(message)
        {
        }
    }
}
