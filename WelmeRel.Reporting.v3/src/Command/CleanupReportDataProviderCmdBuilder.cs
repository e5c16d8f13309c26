/*
 * Builds the outgoing "_CleanupReportDataProvider" command, giving it a route and attaching the
 * provider ID as a named value.
 */
using Privitix.Nmea;

namespace WelmeRel.Reporting.v3.Command
{
    /// <summary>
    /// Builder for cleanup command
    /// </summary>
    public sealed class CleanupReportDataProviderCmdBuilder : FRCMD
    {
        public CleanupReportDataProviderCmdBuilder(int iProviderID, ROUTE route)
            : base(null, "_CleanupReportDataProvider", ParameterType.Nmea, 0, null)
        {
            SetRoute(route);
            // The name must match "ProviderID" as checked by the executor's DoProcessSentence, or
            // its provider ID stays 0.
            AddSentence(new FRVAL("ProviderID", iProviderID));
        }
    }
}
