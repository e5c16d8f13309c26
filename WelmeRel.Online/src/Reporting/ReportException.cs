using System;
using System.Web;

namespace WelmeRel.Online.Reporting {
    /// <summary>
    /// Exception classes for WelmeRel Report Manager
    /// </summary>
    public class ReportException : CallaVexException {
        /// <summary>
        /// Constructor with a message text.
        /// </summary>
        /// <param name="strMessage">The text message used when throwing this exception</param>
        public ReportException(string strMessage)
            : base(strMessage) {
        }

        /// <summary>
        /// Constructor with message text and inner exception.
        /// </summary>
        /// <param name="strMessage">The text message used when throwing this exception</param>
        /// <param name="exInner">The exception being packed / wrapped in this exception.</param>
        public ReportException(string strMessage, Exception exInner)
            : base(strMessage, exInner) {
        }

        /// <summary>
        /// Constructor with a message text.
        /// </summary>
        /// <param name="strMessage">The text message used when throwing this exception</param>
        /// <param name="strLanguageKey">The languagekey to be used when displaying a user friendly error message.</param>
        public ReportException(string strMessage, string strLanguageKey)
            : base(strMessage, strLanguageKey) {
        }
    }
}
