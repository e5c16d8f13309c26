/*
 * Lists the two states a report's processing can be in.
 */
using NLog;
using Jayrock.Json;
using WelmeRel.Reporting.v3;

namespace WelmeRel.Reporting.Web.v3.Service
{
    public enum ReportProcessingState
    {
        Processing,
        Done
    }
}
