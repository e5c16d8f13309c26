/*
 * Writes script log output through an NLog logger named by the given namespace, at Info level for
 * values and Error level for exception messages. An optional prefix set at construction goes
 * before every logged value.
 */
using System;
using NLog;
using NLog.Config;
using NLog.Targets;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Scripting
{
    public class FileScriptLogger : IScriptLogger
    {
        private Logger m_nlog = null;
        private string m_strPrefix = null;

        public FileScriptLogger(string strNamespace)
        {
            m_nlog = NLog.LogManager.GetLogger(strNamespace);
        }

        public FileScriptLogger(string strNamespace, string strPrefix)
            : this(strNamespace)
        {
            m_strPrefix = strPrefix;
        }

        public void log(object oInfo)
        {
            string strText = string.Empty;

            // With prefix "[x] " and a null value, the Info line is just "[x] "; with no prefix
            // and null, an empty line is still logged.
            if (m_strPrefix != null)
                strText = m_strPrefix;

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

            m_nlog.Info(strText);
        }

        public void Error(Exception ex)
        {
            m_nlog.Error(ex.Message);
        }
    }
}
