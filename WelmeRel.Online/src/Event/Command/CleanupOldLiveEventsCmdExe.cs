/*
 * Runs the _CleanupOldLiveEvents command. Incoming sentences are ignored, and Begin and Rollback
 * do nothing. The command asks for no acknowledgement. All of the work happens in Commit: it
 * checks for the system user, then repeatedly calls GateEventWriter.RemoveOldGateEvents with a
 * 30-day UTC cutoff and a size of 250 until a call returns zero or less. Only after that does it
 * call the base commit.
 */
using System;
using System.Threading;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Event.DAO;
using NLog;

namespace WelmeRel.Online.Event.Command
{
    [Loadable(Installable = true, Description = "Deletes live events older than 30 days")]
    public class CleanupOldLiveEventsCmdExe : OutgoingSystemCmd
    {
        private static readonly int COMMIT_SIZE = 250;
        private static readonly int COMMIT_SLEEP = 10;
        
        private static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.DoNotCare; }
        }

        public override void Begin()
        {
            // No preparation
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            // No processing necessary
        }

        public override void Commit()
        {
            AssertSystemUser();
            // The cutoff is computed once, so every call in the loop below uses the same instant,
            // exactly 30 days before Commit started.
            DateTime minDate = DateTime.UtcNow.AddDays(-30);

            // The loop keeps going while the call reports a positive count. A first call that
            // returns 0 skips the loop body entirely, so no sleep happens.
            while (GateEventWriter.RemoveOldGateEvents(minDate, COMMIT_SIZE) > 0)
            {
                // The 10 ms pause runs once after each call that returned a positive count.
                Thread.Sleep(COMMIT_SLEEP);
            }

            // The base commit runs only once the deletion loop has finished.
            base.Commit();
        }

        public override void Rollback()
        {
        }

        public override string Name
        {
            get
            {
                // This string matches the command name set by CleanupOldLiveEventsCmdBuilder.
                return "_CleanupOldLiveEvents";
            }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
