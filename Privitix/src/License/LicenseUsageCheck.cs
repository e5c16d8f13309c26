using System;

using NLog;

namespace Privitix.License
{
    /// <summary>
    /// Checks that a server licence, besides carrying a valid signature, describes a usable
    /// grant: it has a licence ID and a licensed user count that is not negative.
    /// </summary>
    public class LicenseUsageCheck
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public bool IsValid(ServerLicense license)
        {
            bool bValid = license.LicenseID != Guid.Empty && license.LicensedUsers >= 0;
            if (!bValid)
            {
                m_nlog.Warn("License {0} (ID {1}) is not usable", license, license.LicenseID);
            }
            return bValid;
        }
    }
}
