/*
 * Refreshes one named scheduler at the request of a trusted system connection. DoProcessSentence
 * reads a scheduler name and an action number from FRVAL sentences, matching the names
 * case-insensitively. Commit passes the name to the application's scheduler manager. Any failure
 * in Commit, including one from base.Commit, is logged together with the action and name and is
 * not rethrown.
 */
using System;
using Privitix.Nmea;
using Privitix.Reflection;


namespace WelmeRel.Online.Command
{
    /*
     * Used when controling schedulers (refresh).
     */
    [Loadable(Installable = true, Description = "Controling schedulers.")]
    public class SchedulerCmdExe : SystemCmd
    {
        private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private string m_strScheduler;
        private int m_iAction;

        public override void Begin()
        {

        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);

                // Names are lowered with the invariant culture, so "Name", "NAME" and "name" all
                // match. A repeated name overwrites the earlier value.
                if (val.Name.ToLowerInvariant() == "name")
                {
                    m_strScheduler = val.Value;
                }
                else if (val.Name.ToLowerInvariant() == "action")
                {
                    // On a parse failure TryParse leaves the action at 0, and processing continues
                    // after the log entry.
                    if (!int.TryParse(val.Value, out m_iAction))
                        m_nlog.Error("Failed to parse action '{0}'", val.Value);
                }
            }
        }

        public override void Commit()
        {
            try
            {
                Privitix.Scheduling.SchedulerManager sm = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager();

                // A null manager is logged rather than thrown, so base.Commit still runs.
                if (sm != null)
                {
                    sm.Refresh(m_strScheduler);                    
                }
                else
                    m_nlog.Error("Scheduler manager is null. This should never happen!");

                base.Commit();
            }
            catch (Exception ex)
            {
                m_nlog.ErrorException(string.Format("Error performing action = {0} on scheduler = {1}", m_iAction, m_strScheduler), ex);
            }
        }

        public override void Rollback()
        {           
        }

        public override string Name
        {
            get
            {
                return "_SchedulerCmd";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }
    }
}
