/*
 * Serializable record of one user's delivery of one scheduled report run. ScheduledReportStatusID
 * links it to a status row, and UserID names the user. It also carries the saved file path, the
 * per-recipient state, error text and the last update time.
 */
using System;

using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    [Serialize]
    public class ScheduledReportRecipient
    {
        public ScheduledReportRecipient()
        {
        }

        /// <summary>
        /// Serialized under the key "id"; the other properties here carry no explicit key.
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get;
            set;
        }

        [Serialize]
        public int ScheduledReportStatusID
        {
            get;
            set;
        }

        [Serialize]
        public int UserID
        {
            get;
            set;
        }

        [Serialize]
        public string FilePath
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


        [Serialize]
        public ScheduledReportRecipientState RecipientState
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
