using System;

namespace WelmeRel.Deploy
{
    /// <summary>
    /// String literals containing valid category names
    /// </summary>
    public static class DeployPackageCategory
    {
        /// <summary>
        /// Category values are compared as plain strings, so the spacing and casing here must match
        /// the package XML exactly.
        /// </summary>
        public static readonly string ServerUpgrade = "Server Upgrade";

        public static readonly string Core = "Core";

    }
}
