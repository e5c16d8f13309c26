/*
 * Recipient record extended with the recipient's email and name; ScheduledReportReader returns
 * this type for recipient queries.
 */
using Privitix.Serialization;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    [Serialize]
    public class ScheduledReportRecipientBag: ScheduledReportRecipient
    {
        [Serialize]
        public string Email
        {
            get;
            set;
        }

        [Serialize]
        public string Name
        {
            get;
            set;
        }

    }
}
