using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using IDComponent.Utility;

namespace IDComponent.Connect
{
    /// <summary>
    /// Server certificates that this program trusts besides those the platform accepts: the
    /// thumbprints given to Initialize and those stored under "ApiTrust" in the common INI
    /// ("TrustedThumbprints", comma separated). <see cref="HttpConnect.ValidateServerCertificate"/>
    /// asks it. With signature validation off, only the platform's verdict counts.
    /// </summary>
    public static class ApiTrustCache
    {
        private static readonly HashSet<string> thumbprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static ProcessRole Role { get; private set; }

        public static bool SignatureValidationEnabled { get; private set; }

        public static bool IsInitialized { get; private set; }

        public static void Initialize(ProcessRole role, bool signatureValidationEnabled, IEnumerable<string> pinnedThumbprints = null, Util util = null)
        {
            lock (thumbprints)
            {
                Role = role;
                SignatureValidationEnabled = signatureValidationEnabled;
                thumbprints.Clear();
                if (pinnedThumbprints != null)
                {
                    foreach (string thumbprint in pinnedThumbprints)
                    {
                        Add(thumbprint);
                    }
                }
                if (util != null)
                {
                    string stored = string.Empty;
                    util.ReadUserProfile(util.APPDATA_PATH + util.IBCOMMON + "\\", util.IBWINIDRIVEINI, "ApiTrust", "TrustedThumbprints", ref stored);
                    foreach (string thumbprint in stored.Split(','))
                    {
                        Add(thumbprint);
                    }
                }
                IsInitialized = true;
            }
        }

        /// <summary>True when signature validation is on and the certificate's thumbprint is trusted.</summary>
        public static bool IsTrusted(string host, X509Certificate certificate)
        {
            if (certificate == null || !SignatureValidationEnabled)
            {
                return false;
            }
            string thumbprint = new X509Certificate2(certificate).Thumbprint;
            lock (thumbprints)
            {
                return thumbprints.Contains(thumbprint);
            }
        }

        private static void Add(string thumbprint)
        {
            string clean = (thumbprint ?? string.Empty).Replace(" ", string.Empty).Trim();
            if (clean.Length > 0)
            {
                thumbprints.Add(clean);
            }
        }
    }
}
