/*
 * Runs a _ResetAccumulator command by bringing every accumulator of one type to zero at a given
 * time. DoProcessSentence reads the type id and the reset time from FRVAL sentences. Commit checks
 * both values and the sending user, then applies a scheduled-reset correction to each accumulator
 * of that type. A failure on one accumulator is logged, and the remaining ones are still reset.
 */
using System;

using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Directory;
using WelmeRel.Online.Net.Direct;
using NLog;
using System.Globalization;
using WelmeRel.Online.Command.Outgoing;

namespace WelmeRel.Online.Accumulator.Command
{
    /// <summary>
    /// Handles ResetAccumulatorCommand received from trusted source. 
    /// 
    /// The command has to be sent from the server directly and the session that the command is sent with 
    /// has to be coming from a system like principals. 
    /// 
    /// __NB_WARNING_SKIP__
    /// </summary>
    ///<code>
    ///FRCMD _ResetAccumulator ROUTE(device,45,tcp)
    ///FRVAL AccumulatorTypeID=4
    ///FRVAL ResetTime={}
    ///FRCST
    ///</code>
    [Loadable(Installable = true, Description = "Reset Accumulator")]
    public class ResetAccumulatorCmdExe : OutgoingSystemCmd
    {
        private NLog.Logger m_log = NLog.LogManager.GetCurrentClassLogger();

        private int m_iAccumulatorTypeID;
        private DateTime m_dtResetTime;

        public override string Name
        {
            get
            {
                return "_ResetAccumulator";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }

        public override bool RequiresAck
        {
            get
            {
                return false;
            }
        }

        public override Privitix.Message.QueueExecuteMode QueueExecuteMode
        {
            get
            {
                return Privitix.Message.QueueExecuteMode.DoNotCare;
            }
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);
                if (frVal.IsName("AccumulatorTypeID"))
                {
                    // int.Parse throws on a non-numeric value, so the command fails before Commit
                    // runs.
                    this.m_iAccumulatorTypeID = int.Parse(frVal.Value);
                }
                else if (frVal.IsName("ResetTime"))
                {
                    // RoundtripKind keeps the offset or UTC kind written by the builder's "o"
                    // format.
                    this.m_dtResetTime = DateTime.Parse(frVal.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                }
            }
        }

        public override void Commit()
        {
            AssertParameters();
            AssertSystemUser();

            AccumulatorReader reader = new AccumulatorReader();
            foreach (Accumulator acc in reader.GetByAccumulatorType(this.m_iAccumulatorTypeID))
            {
                try
                {
                    double value = 0;
                    // Passes 0 as the corrected value at the reset time, tagged as a scheduled
                    // reset.
                    acc.Correct(value, m_dtResetTime, CorrectionKind.ScheduledReset);
                }
                catch (Exception ex)
                {
                    // Logged and swallowed so the loop carries on with the next accumulator.
                    m_log.ErrorException(string.Format("Could not Reset Accumulator Type {0} (ID: {1}) for userID {2}", acc.AccumulatorTypeName, acc.AccumulatorTypeID, acc.UserID), ex);
                    // try to reset all other types
                }
            }
            base.Commit();
        }

        public override void Begin()
        {
        }

        public override void Rollback()
        {
        }

        #region Additional methods

        /// <summary>
        /// The type id must be positive, and the reset time must differ from default(DateTime),
        /// which is also its value if no ResetTime sentence arrived.
        /// </summary>
        protected void AssertParameters()
        {
            if (m_iAccumulatorTypeID <= 0)
            {
                throw new InvalidOperationException("Accumulator Type id is not set.");
            }

            if (m_dtResetTime == default(DateTime))
            {
                throw new InvalidOperationException("Reset Time is not set.");
            }
        }

        #endregion
    }
}
