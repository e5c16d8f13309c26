/*
 * Extends a script run result with the HTTP status code, status message and response body taken
 * from an HttpExposable, with or without a failure exception. The three values are exposed as
 * read-only serialized properties.
 */
using System;

namespace WelmeRel.Online.Scripting {
    [Privitix.Serialization.Serialize]
    public class ClickScriptRunResult : ScriptRunResult {
        public ClickScriptRunResult(EditorScriptLogger logger, HttpExposable he) : base(logger) {
            // With a null HttpExposable, the three fields keep their empty-string defaults rather
            // than null.
            if (he != null) {
                this.m_strStatusCode = he.statusCode.ToString();
                this.m_strStatusMessage = he.statusMessage;
                this.m_strResponse = he.response;
            }
        }

        public ClickScriptRunResult(EditorScriptLogger logger, Exception ex, HttpExposable he)
            : base(logger, ex) {
            if (he != null) {
                this.m_strStatusCode = he.statusCode.ToString();
                this.m_strStatusMessage = he.statusMessage;
                this.m_strResponse = he.response;
            }
        }

        /// <summary>
        /// Field initializers run before the constructor body, so these defaults are already set
        /// when the values are copied from he.
        /// </summary>
        string m_strResponse = "";
        string m_strStatusCode = "";
        string m_strStatusMessage = "";

        [Privitix.Serialization.Serialize]
        public string Response { get { return m_strResponse; } }
        [Privitix.Serialization.Serialize]
        public string StatusCode { get { return m_strStatusCode; } }
        [Privitix.Serialization.Serialize]
        public string StatusMessage { get { return m_strStatusMessage; } }
    }
}
