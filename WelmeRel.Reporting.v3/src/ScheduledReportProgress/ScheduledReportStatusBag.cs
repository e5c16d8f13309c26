/*
 * Status record enriched for display with application and report names, the recipient list and the
 * last update time, plus two derived read-only flags. PermanentlyFailed reads Recipients whenever
 * ReportState is not PermanentFailure. Resendable builds on PermanentlyFailed, so Recipients must
 * be filled before either flag is read.
 */
using System;
using System.Collections.Generic;

using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    [Serialize]
    public class ScheduledReportStatusBag: ScheduledReportStatus
    {
        [Serialize]
        public string ApplicationName
        {
            get;
            set;
        }
        /// <summary>
        /// The only property in this class without a Serialize attribute; it is used by Resendable.
        /// </summary>
        public bool ApplicationDeleted { get; set; }

        [Serialize]
        public string ReportName
        {
            get;
            set;
        }

        [Serialize]
        public string ReportDefinitionName
        {
            get; 
            set;
        }

        [Serialize]
        public List<ScheduledReportRecipientBag> Recipients
        {
            get;
            set;
        }

        [Serialize]
        public DateTime LastUpdated
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates if the report has failed and is not expected to recover without a resend
        /// </summary>
        [Serialize]
        public bool PermanentlyFailed
        {
            get
            {
                // A report-level permanent failure decides the result without looking at
                // recipients.
                if (this.ReportState == ScheduledReportState.PermanentFailure)
                    return true;

                // A single recipient in FileSavingFailure, PermanentFailure or RenderingFailure
                // marks the whole report failed, except while the report is Resending; for
                // example, a Resending report with one RenderingFailure recipient yields false.
                var failedRecipient = this.Recipients.Find(p => (p.RecipientState == ScheduledReportRecipientState.FileSavingFailure ||
                    p.RecipientState == ScheduledReportRecipientState.PermanentFailure ||
                    p.RecipientState == ScheduledReportRecipientState.RenderingFailure) &&
                    !(this.ReportState == ScheduledReportState.Resending));

                if (failedRecipient != null) 
                    return true;

                return false;
            }
        }

        [Serialize]
        public bool Resendable
        {
            // All four conditions must hold. A permanently failed report with JobHandleID 0, or
            // one whose application was deleted, is not resendable, and a Resending report never
            // is.
            get { return this.PermanentlyFailed && this.JobHandleID > 0 && this.ReportState != ScheduledReportState.Resending && !this.ApplicationDeleted; }
        }

    }
}
