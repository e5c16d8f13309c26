/*
 * Executes the _CloseFlagNotifier system command built by CloseFlagNotifierCmdBuilder. Each
 * incoming sentence carries a tag and a value, and DoProcessSentence keeps the operation name and
 * user ID in fields. Commit then finds the flag notifier events recorded for that operation and
 * user, and finishes each event's expression evaluator on behalf of that user. Sentences must
 * therefore be processed before Commit.
 */
using System.Collections.Generic;

using Privitix.Nmea;
using Privitix.Reflection;

using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using NLog;

namespace WelmeRel.Online.Notification.Flag.Command
{
    [Loadable(Installable = true, Description = "_CloseFlagNotifier")]
    public class CloseFlagNotifierCmdExe : SystemCmd
    {
        protected override void DoProcessSentence(Sentence sentence)
        {
            // Field 1 holds the tag and field 2 the value, matching the Operation and UserID
            // sentences that the builder adds; any other tag is ignored.
            string strTag = sentence.GetField(1);
            string strValue = sentence.GetField(2);

            switch (strTag)
            {
                case "Operation":
                    m_strOperation = strValue;
                    break;
                case "UserID":
                    // A value that doesn't parse leaves m_iUserID at 0, which Commit treats as no
                    // user.
                    int.TryParse(strValue, out m_iUserID);
                    break;
            }
        }

        public override void Commit()
        {
            // Nothing is closed unless both an operation name and a positive user ID were
            // received.
            if (!string.IsNullOrEmpty(m_strOperation) && m_iUserID > 0)
            {
                EventExpressionEvaluatorReader eeeReader = new EventExpressionEvaluatorReader();
                WelmeRel.Online.Notification.Flag.FlagNotifierEventReader reader = new WelmeRel.Online.Notification.Flag.FlagNotifierEventReader();
                // The IDs are copied into a list, so the query is read completely before any event
                // is loaded.
                List<long> ids = new List<long>(reader.GetIDsByOperationAndUser(m_strOperation, m_iUserID));

                GateUser gateUser = new GateUser();
                gateUser.LoadByID(m_iUserID);

                // loop all events
                foreach (long iID in ids)
                {
                    GateEventWriter eventWriter = new GateEventWriter();
                    eventWriter.LoadByLongID(iID);

                    // Each event is loaded by its ID to get its evaluator ID, and that evaluator
                    // is finished with the loaded user.
                    EventExpressionEvaluator.Finish(eventWriter.EventExpressionEvaluatorID, gateUser);
                }
            }

            // Called whether or not any event was closed.
            base.Commit();
        }

        #region IGateCommand Members

        /// <summary>
        /// The command name
        /// </summary>
        public override string Name
        {
            get { return "_CloseFlagNotifier"; }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }

        #endregion

        /// <summary>
        /// Set by DoProcessSentence and read by Commit; they stay null and 0 until the matching
        /// sentence arrives.
        /// </summary>
        private string m_strOperation = null;
        private int m_iUserID = 0;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        #region IGateCommand Members

        /// <summary>
        /// There is no action done in the begin command.
        /// </summary>
        public override void Begin()
        {
            //do nothing
        }

        /// <summary>
        /// There is no action done in the rollback
        /// </summary>
        public override void Rollback()
        {
            //do nothing
        }

        #endregion
    }
}
