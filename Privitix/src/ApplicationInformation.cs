namespace Privitix
{
    /// <summary>
    /// Version information of the framework.
    /// </summary>
    public static class ApplicationInformation
    {
        /// <summary>
        /// Framework version string.
        /// </summary>
        public const string Version = "3.0.0.2583";

        /// <summary>
        /// The file version differs from the assembly Version above.
        /// </summary>
        public const string FileVersion = "4.0.0.5211";
    }
}
