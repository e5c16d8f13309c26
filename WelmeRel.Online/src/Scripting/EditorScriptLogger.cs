/*
 * Accumulates script log output as text in memory, one "log: "-prefixed, newline-terminated line
 * per call, so a caller can read the whole run from TextLog afterwards.
 */
using System;

namespace WelmeRel.Online.Scripting
{
    public class EditorScriptLogger : IScriptLogger
    {
        public string TextLog = string.Empty;

        [EditorDescription("log(valueOrObject) - Logs a primitive value or object as JSON to:\r\n- Test output when testing from the editor;\r\n- Terminal or file on real execution (check guide for the script type for details).")]
        public void log(object valueOrObject)
        {
            // Null values add nothing; script objects and DateTime values are serialized as JSON,
            // everything else uses ToString.
            if (valueOrObject != null)
            {
                if (valueOrObject is Jint.Native.JsObject || valueOrObject is DateTime)
                {
                    this.TextLog += "log: " + Jint.Json.JsonConverter.Serialize(valueOrObject) + "\n";
                }
                else
                {
                    this.TextLog += "log: " + valueOrObject.ToString() + "\n";
                }
            }
        }
    }
}
