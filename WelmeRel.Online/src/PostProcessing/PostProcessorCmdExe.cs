/*
 * System command named _PostProcessor in the WelmeRel namespace. It ignores its sentences, and on
 * Commit it only logs, checks that the caller is the system user, and completes.
 */
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Message;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Command;
using Privitix.DAO;
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net.Direct;
using Privitix.Directory;
using NLog;

namespace WelmeRel.Online.PostProcessing
{
    // PostProcessorCmdExe
    [Loadable(Description = "PostProcessor Command", Installable = true)]
    public class PostProcessorCmdExe : OutgoingSystemCmd
    {
      // Begin
      public override void Begin ( )
      {
      }

	    // DoProcessSentence 
        protected override void DoProcessSentence(Sentence sentence)
	    {
	    }
      // Rollback
	    public override void Rollback ( )
	    {
	    }

        // Commit
        public override void Commit()
        {
            m_nlog.Info("Start background process tracks");
                        
            // AssertSystemUser runs before base.Commit, so the command completes only after that
            // check has passed.
            AssertSystemUser();
            
            base.Commit();
        }

        // RequiresAck
        public override bool RequiresAck
        {
            get
            {
                // Receivers are not asked to acknowledge this command.
                return false;
            }
        }

        // QueueExecuteMode
        public override QueueExecuteMode QueueExecuteMode
        {
            get
            {
                // Always queued, so the sender does not wait while the post processor runs.
                return QueueExecuteMode.ForceAsync;
            }
        }

        // Name
        public override string Name
        {
            get { return "_PostProcessor"; }

        }

        // Namespace
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Log output goes under the GatePostProcessorService logger name, not this class's name.
        /// </summary>
        private Logger m_nlog = LogManager.GetLogger("GatePostProcessorService");
    }
}
