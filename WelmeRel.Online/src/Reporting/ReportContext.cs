using System;
using System.Globalization;
using Privitix.Localization;
namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Holds the values a report needs for one request: the application, the locale and the
    /// client's culture and UTC offset. It is set once in the constructor and read only through the
    /// properties.
    /// </summary>
    public class ReportContext
    {
        private int m_iApplicationID;
        private Locale m_Locale;
        private CultureInfo m_ClientCulture;
        private TimeSpan m_ClientUtcOffset;

        public ReportContext(int iApplicationID, Locale locale, CultureInfo culture, TimeSpan tsClientUtcOffset)
        {
            this.m_iApplicationID = iApplicationID;
            this.m_Locale = locale;
            this.m_ClientCulture = culture;
            this.m_ClientUtcOffset = tsClientUtcOffset;
        }

        public virtual int ApplicationID
        {
            get { return this.m_iApplicationID; }
        }
        public virtual Locale Locale
        {
            get { return this.m_Locale; }
        }
        public virtual CultureInfo ClientCulture
        {
            get { return this.m_ClientCulture; }
        }
        /// <summary>
        /// This is the client's offset from UTC, not an absolute local time; for a client at UTC+2
        /// it is two hours.
        /// </summary>
        public virtual TimeSpan LocalTimeOffset
        {
            get { return this.m_ClientUtcOffset; }
        }
    }
}
