using System;

namespace WelmeRel.Reporting.v3.Cleanup
{
    /// <summary>
    /// Supplies the last tracking update time used when deciding on cleanup.
    /// </summary>
    public interface ICleanupInfoBinding
    {
        /// <summary>
        /// Returns the last tracking data update for the asset.
        /// </summary>
        /// <param name="iApplicationID">Matches the application ID property of the report form.</param>
        /// <returns>A date time with "Local kind", or DateTime.MinValue if no timestamp was returned from the ODBC source.</returns>
        DateTime GetCleanupTrackDate(Int32 iApplicationID);
    }
}
