/*
 * Forwards script log values and error text to the current ScriptRoundTrip as messages tagged
 * "Log" or "Error", with no formatting or null handling here.
 */
using System;

namespace WelmeRel.Online.Scripting.ScriptLogger
{
    using WelmeRel.Online.ApplicationConsole;

    public class ApplicationConsoleLogger:IScriptLogger
    {
        public ApplicationConsoleLogger()
        {            
        }

        #region IScriptLogger Members

        public void log(object oInfo)
        {
            ScriptRoundTrip.Current.AddMessage(oInfo, "Log");
        }      

        public void Error(String ex)
        {
            ScriptRoundTrip.Current.AddMessage(ex, "Error");
        }
        #endregion
    }
}
