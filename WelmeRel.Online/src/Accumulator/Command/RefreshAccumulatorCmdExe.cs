/*
 * Refreshes the accumulators held on a user's live connections. DoProcessSentence collects the
 * UserID and AccID parameters. Commit then loads every device the user owns, walks each device's
 * incoming connections and, for every connection carrying an AccumulatorManager, calls Refresh
 * with the account id. Each refresh runs under the connection's write lock with shared DAO
 * batching switched on, and the earlier batching setting is restored afterwards.
 */
using Privitix.Directory;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Direct;
using Privitix.DAO;
using System;
using System.Collections.Generic;
using WelmeRel.Online.Command;

namespace WelmeRel.Online.Accumulator.Command
{
    [Loadable(Installable = true)]
    public class RefreshAccumulatorCmdExe : SystemCmd
    {
        private int m_iUserID = 0;
        private int m_iAccID = 0;

        #region Overridden SystemCmd methods

        public override void Begin()
        {
        }

        /// <summary>
        /// Checks each sentence of the command for user and acc id parameters.
        /// </summary>
        /// <param name="sentence"></param>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);
                // TryParse writes 0 when a value is not a number, so a bad UserID looks the same
                // as a missing one and Commit rejects it. AccID may stay 0 and is passed to
                // Refresh unchanged.
                if (frVal.Name == "UserID")
                    int.TryParse(frVal.Value, out m_iUserID);
                else if (frVal.Name == "AccID")
                    int.TryParse(frVal.Value, out m_iAccID);
            }
        }

        public override void Commit()
        {
            if (m_iUserID == 0)
                throw new ArgumentException("No UserID in parameters was provided");

            NmeaServiceApplication app = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

            List<DeviceBag> deviceBags = new List<DeviceBag>(new DeviceReader().GetByOwnerID(m_iUserID));
            foreach (DeviceBag devBag in deviceBags)
            {
                Device dev = new Device();
                dev.LoadByID(devBag.ID);
                // Get all connections for each device
                foreach (NmeaConnection conn in app.GetIncomingConnections(dev))
                {
                    // Connections without an AccumulatorManager custom object are skipped.
                    AccumulatorManager accmgr = conn.GetCustomObject("AccumulatorManager") as AccumulatorManager;
                    if (accmgr != null)
                    {

                        // Remembered so the finally block restores the caller's batching mode and
                        // releases the connection lock even when Refresh throws.
                        bool isSharedBatchEnabled = false;
                        conn.LockForWriting();
                        try
                        {
                            isSharedBatchEnabled = DAOFactory.IsSharedBatchEnabled;
                            DAOFactory.SetSharedBatchEnabled();
                            accmgr.Refresh(conn, m_iAccID);
                        }
                        finally
                        {
                            conn.UnlockForWriting();
                            DAOFactory.SetSharedBatchEnabled(isSharedBatchEnabled);
                        }

                    }
                }
            }
            base.Commit();
        }

        public override void Rollback()
        {
        }

		#endregion

		#region Overridden Loadable methods

		public override string Name
		{
			get { return "_RefreshAccumulators"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}

		#endregion
	}
}
