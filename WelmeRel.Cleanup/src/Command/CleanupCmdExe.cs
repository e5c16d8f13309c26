/*
 * Runs the "_Cleanup" command. DoProcessSentence collects the application ID, type ID and period
 * from FRVAL sentences into fields. Commit then finds the CleanupProvider type whose loadable type
 * ID matches, configures it from those fields and runs it within the same call. Each provider
 * progress step is copied to the command's progress and flushed. Commit requires the system user,
 * no acknowledgement is required, and Begin and Rollback do nothing.
 */
using System;
using WelmeRel.Cleanup.Providers;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.DAO;

namespace WelmeRel.Cleanup.Command
{
    [Loadable(Description = "_Cleanup command executor.", Installable = true)]
    public class CleanupCmdExe : OutgoingSystemCmd
    {
        public override string Name
        {
            get { return "_Cleanup"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.DoNotCare; } // "Wait": run now when the queue is free, as the cleanup task waits for it
        }

        /// <summary>
        /// These fields are filled by DoProcessSentence before Commit. If a sentence is absent, its
        /// field stays 0 or null, and that value is passed on unchanged.
        /// </summary>
        int m_iApplicationID = 0;
        int m_iTypeID = 0;
        PeriodHelper m_period;
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frval = new FRVAL(sentence);
                // Names are lowercased with the invariant culture, so sentence casing does not
                // matter; any name that is not listed is ignored.
                switch (frval.Name.ToLowerInvariant())
                {
                    case "applicationid":
                        m_iApplicationID = Convert.ToInt32(frval.Value);
                        break;
                    case "typeid":
                        m_iTypeID = Convert.ToInt32(frval.Value);
                        break;
                    case "period":
                        m_period = new PeriodHelper(frval.Value);
                        break;
                    default:
                        break;
                }
            }                     
        }

        public override void Commit()
        {
            AssertSystemUser();

            TypeCollection tc = new TypeCollection();
            tc.LoadByBaseType(typeof(CleanupProvider));            
            // This is a linear search over all CleanupProvider subtypes. The first type whose ID
            // matches runs, then the loop breaks, so at most one provider executes. If no ID
            // matches, nothing runs and Commit still completes.
            foreach (LoadableType type in tc)
            {
                if (type.ID == m_iTypeID)
                {
                    CleanupProvider provider = (CleanupProvider)TypeManager.Load(type, false);
                    provider.TypeID = m_iTypeID;
                    provider.ApplicationID = m_iApplicationID;
                    provider.Period = m_period;
                    provider.CmdQueueItemID = this.CmdQueueItemID;
                    // The handler is attached only around Execute. Removing it with a new delegate
                    // works because delegates compare equal by target and method. If Execute
                    // throws, the handler stays attached and base.Commit is not reached.
                    provider.Progress += new CleanupProvider.ProgressHandler(provider_Progress);
                    provider.Execute();                    
                    provider.Progress -= new CleanupProvider.ProgressHandler(provider_Progress);
                    break;
                }
            }
            
            base.Commit();
        }

        void provider_Progress(CleanupProvider prov, int iStepCurrent, int iStepMax, string strDescription)
        {
            // Each step is flushed right after it is recorded.
            UpdateProgress(iStepCurrent, iStepMax, strDescription, null);
            DoFlushProgress();
        }

        public override void Begin()
        {
        }

        public override void Rollback()
        {
        }
    }
}
