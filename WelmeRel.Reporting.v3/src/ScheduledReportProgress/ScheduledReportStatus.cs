/*
 * Serializable record of one scheduled run of a report. It holds the report ID, the job manager
 * handle and the current ScheduledReportState. It also holds the ScheduledAt and ScheduledFor
 * times, the reporting period covered, the delivery transport and any error text.
 * ScheduledReportStatusBag extends it for display, and ScheduledReportStatusWriter persists
 * matching fields.
 */
using System;

using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    [Serialize]
    public class ScheduledReportStatus
    {
        /// <summary>
        /// Serialized under the key "id"; every other property here has no explicit key.
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get;
            set;
        }

        [Serialize]
        public int ReportID
        {
            get;
            set;
        }

        /// <summary>
        /// The job manager's identifier for this report
        /// </summary>
        [Serialize]
        public int JobHandleID
        {
            get; 
            set;
        }

        [Serialize]
        public ScheduledReportState ReportState
        {
            get;
            set;
        }

        [Serialize]
        public DateTime ScheduledAt
        {
            get;
            set;
        }

        [Serialize]
        public DateTime ScheduledFor
        {
            get;
            set;
        }

        [Serialize]
        public DateTime PeriodStart
        {
            get;
            set;
        }

        [Serialize]
        public DateTime PeriodEnd
        {
            get;
            set;
        }

        [Serialize]
        public ReportDeliveryTransport Transport
        {
            get;
            set;
        }

        [Serialize]
        public string ErrorMessage
        {
            get;
            set;
        }
    }
}
