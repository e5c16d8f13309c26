/*
 * Turns script log values into prefixed text and hands each line to a caller-supplied writer
 * delegate, passing this logger as sender.
 */
using System;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Scripting
{
    public class TerminalScriptLogger:IScriptLogger
    {
        /// <summary>
        /// Receives the logger as sender and the finished text as arg; as called here, arg is
        /// always a string.
        /// </summary>
        public delegate void TerminalWriterHandle(object sender, object arg);

        private TerminalWriterHandle m_write;
        private string m_strPrefix = null;

        public TerminalScriptLogger(TerminalWriterHandle twh)
        {
            m_write = twh;
        }

        public TerminalScriptLogger(TerminalWriterHandle twh,string strPrefix):this(twh)
        {            
            m_strPrefix = strPrefix;
        }

        public void log(object oInfo)
        {
            string strText = string.Empty;

            if (m_strPrefix != null)
                strText = m_strPrefix;

            // A null value leaves only the prefix, or an empty string when none was given, and the
            // delegate is still called.
            if (oInfo != null)
            {
                if (oInfo is Jint.Native.JsObject || oInfo is DateTime)
                {
                    strText += Jint.Json.JsonConverter.Serialize(oInfo);
                }
                else
                {
                    strText += oInfo.ToString();
                }
            }

            m_write(this,strText);
        }
    }
}
