/*
 * View model carrying a single serializable email setting for scheduled reports.
 */
using Privitix.Serialization;
using Privitix.Web;

namespace WelmeRel.Reporting.v3.ScheduledReportProgress
{
    [Serialize]
    public class ScheduledReportSettingsBag : ViewBag
    {
        /// <summary>
        /// Starts as an empty string, so Email reads as "" rather than null until it is assigned.
        /// </summary>
        private string m_strEmail = "";

        public ScheduledReportSettingsBag()
        {
        }

        [Serialize]
        public string Email
        {
            get { return m_strEmail; }
            set { m_strEmail = value; }
        }
    }
}
