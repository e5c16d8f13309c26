/*
 * Carries the outcome of an editor test run: the logger and any exception go to the
 * ScriptRunResult base, and the script's response is kept to expose its body.
 */
using System;
using Privitix.Serialization;
using WelmeRel.Online.Scripting;

namespace WelmeRel.WebServiceScript.Service
{
    [Serialize()]
    public class WebServiceScriptRunResult : ScriptRunResult
    {
        /// <summary>
        /// Stays null when no response was passed in.
        /// </summary>
        private HttpListenerResponseExposable m_response = null;

        public WebServiceScriptRunResult (EditorScriptLogger logger, HttpListenerResponseExposable response)
            :base(logger)
        {
            m_response = response;
        }

        public WebServiceScriptRunResult (EditorScriptLogger logger, HttpListenerResponseExposable response, Exception ex)
            :base(logger, ex)
        {
            m_response = response;
        }

        [Serialize()]
        public string ResponseBody
        {
            get
            {
                // Yields an empty string instead of null when no response was captured.
                return (m_response == null) ? string.Empty : m_response.body;
            }
        }
    }
}
