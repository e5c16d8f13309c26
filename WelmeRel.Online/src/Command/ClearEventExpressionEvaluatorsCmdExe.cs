/*
 * Collects user IDs from the UID value sentences fed to the command, then on commit finds every
 * device owned by those users and clears the event expression evaluators on each device's incoming
 * NMEA connections. The base Commit runs after the clearing, even when no UID was received.
 */
using System.Collections.Generic;
using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Functional.Linq;
using NLog;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable=true,Description="Clears Event Expression Evaluators from NMEA connections.")]
    public class ClearEventExpressionEvaluatorsCmdExe : SystemCmd
    {
        public const string CommandName = "_ClearEventExpressionEvaluators";
        /// <summary>
        /// Stays null until the first UID sentence arrives, so Commit has to check for both null
        /// and empty.
        /// </summary>
        private List<int> m_iArrUserID;

        #region SystemCmd overrides
        public override void Begin() { }
        public override void Rollback() { }
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);
                if (val.IsName("UID"))
                {
                    if (m_iArrUserID == null)
                        m_iArrUserID = new List<int>();

                    // int.Parse throws on a non-numeric value, and repeated IDs are added again
                    // without any check.
                    m_iArrUserID.Add(int.Parse(val.Value));
                }
            }
        }
        #endregion

        public override void Commit()
        {
            if (m_iArrUserID != null && m_iArrUserID.Count > 0)
            {
                DeviceReader reader = new DeviceReader();

                // The owner lookup runs once for the whole list, and its results are buffered with
                // ToList before any clearing starts.
                foreach (DeviceBag item in reader.GetByOwnerIDs(m_iArrUserID).ToList())
                {
                    m_clearEventExpressionEvaluators(item.ID);
                }
            }

            base.Commit();
        }

        public override string Name
        {
            get { return CommandName; }
        }
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        static void m_clearEventExpressionEvaluators(int iDeviceID)
        {
            Device dev = new Device();
            dev.LoadByID(iDeviceID);

            // A device can have several incoming connections, and each one returned is cleared.
            NmeaConnection[] arr = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetIncomingConnections(dev);

            foreach (NmeaConnection incomingConn in arr)
            {
                incomingConn.ClearEventExpressionEvaluators();
            }
        }
    }
}
