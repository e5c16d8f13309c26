/*
 * Fans each logged value out to every logger in the array, in array order.
 */
using System;

namespace WelmeRel.Online.Scripting
{
    class MultiScriptLogger:IScriptLogger
    {
        private IScriptLogger[] m_arrLoggers;

        internal MultiScriptLogger(IScriptLogger[] arrLoggers)
        {
            m_arrLoggers = arrLoggers;
        }

        public void log(object oInfo)
        {
            foreach (IScriptLogger logger in m_arrLoggers)
            {
                logger.log(oInfo);
            }
        }

        internal void Error(Exception ex)
        {
            foreach (IScriptLogger logger in m_arrLoggers)
            {
                // Exceptions reach only FileScriptLogger entries; loggers of any other type ignore
                // Error calls made through this class.
                if (logger is FileScriptLogger)
                {
                    (logger as FileScriptLogger).Error(ex);
                }
            }
        }
    }
}
