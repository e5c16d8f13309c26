using System;
using NLog;

namespace WelmeRel.Archiving.Status
{
    /// <summary>
    /// Progress of an archiving run, divided into a number of sections that are started one
    /// after the other (InitSection) and advanced in steps (Step). Every change is logged with
    /// the share of the whole run done so far.
    /// </summary>
    public class Progress
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        private int m_iSectionCount;
        private int m_iSectionsStarted = 0;
        private double m_dSectionSteps = 0;
        private double m_dSectionDone = 0;

        public Progress(int iSectionCount)
        {
            m_iSectionCount = iSectionCount;
        }

        /// <summary>
        /// The error that ended the run, if any.
        /// </summary>
        public Exception Error { get; set; }

        /// <summary>
        /// Starts the next section, made of iSteps steps.
        /// </summary>
        public void InitSection(int iSteps, string strDescription)
        {
            m_iSectionsStarted++;
            m_dSectionSteps = iSteps;
            m_dSectionDone = 0;
            m_Log(strDescription);
        }

        /// <summary>
        /// Advances the current section by dSteps (a fraction of a step is allowed).
        /// </summary>
        public void Step(double dSteps, string strDescription)
        {
            m_dSectionDone += dSteps;
            m_Log(strDescription);
        }

        private void m_Log(string strDescription)
        {
            m_nlog.Debug("{0:0.0}% {1}", m_GetPercent(), strDescription);
        }

        /// <summary>
        /// Sections done plus the done part of the current one, of all sections; a section
        /// without steps counts as done.
        /// </summary>
        private double m_GetPercent()
        {
            if (m_iSectionCount <= 0)
                return 100;
            double dCurrent = m_dSectionSteps > 0 ? Math.Min(1, m_dSectionDone / m_dSectionSteps) : 1;
            double dDone = Math.Max(0, m_iSectionsStarted - 1) + (m_iSectionsStarted > 0 ? dCurrent : 0);
            return Math.Min(100, 100 * dDone / m_iSectionCount);
        }
    }
}
