using System.Collections.Generic;
using System.Threading;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Online.Accumulator.Command
{
    //FRCMD _CleanupAccumulator ROUTE(device,<_BACKGROUND>,tcp)
    //FRVAL AccumulatorID=34
    /// <summary>
    /// Background command that deletes the recorded data (accumulator_data and accumulator_info
    /// rows) of an accumulator that was removed (soft deleted).
    /// </summary>
    [Loadable(Installable = true, Description = "Deletes the data of a removed accumulator")]
    public class CleanupAccumulatorCmdExe : OutgoingSystemCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private const int COMMIT_SIZE = 250;
        private const int COMMIT_SLEEP = 10;

        private int m_iAccumulatorID = 0;

        public override void Begin()
        {
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);
                if (val.IsName("AccumulatorID"))
                {
                    m_iAccumulatorID = Parser.ParseNmeaInt(val.Value);
                }
            }
        }

        public override void Rollback()
        {
        }

        public override void Commit()
        {
            CleanupAccumulator(m_iAccumulatorID);
            base.Commit();
        }

        /// <summary>
        /// Deletes all data of the accumulator, info block by info block, in batches of
        /// COMMIT_SIZE rows.
        /// </summary>
        public static void CleanupAccumulator(int iAccumulatorID)
        {
            AccumulatorInfoReader accInfoReader = new AccumulatorInfoReader();
            List<AccumulatorInfo> listInfos = new List<AccumulatorInfo>(accInfoReader.Get(iAccumulatorID));

            foreach (AccumulatorInfo accInfo in listInfos)
            {
                // A full batch means more rows may remain.
                while (Accumulator.ClearDataForInfoID(accInfo.ID, COMMIT_SIZE) == COMMIT_SIZE)
                {
                    Thread.Sleep(COMMIT_SLEEP);
                }

                accInfo.LoadByID(accInfo.ID);
                accInfo.Remove();
                accInfo.Update();
            }

            m_nlog.Info("Accumulator {0}: data of {1} info blocks deleted", iAccumulatorID, listInfos.Count);
        }

        public override bool RequiresAck
        {
            get { return false; }
        }

        public override string Name
        {
            get { return "_CleanupAccumulator"; }
        }

        public override string Namespace
        {
            get { return "WelmeRel"; }
        }
    }
}
