namespace Privitix.Nmea
{
    /// <summary>
    /// An enum describing the parameters
    /// </summary>
    public enum ParameterType {
        /// <summary>
        /// The parameters are inline
        /// </summary>
        Inline,
        /// <summary>
        /// The parameters are NMEA-style (with checksums etc).
        /// </summary>
        Nmea
    };
}
