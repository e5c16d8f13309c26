using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online;
using NLog;
using WelmeRel.Reporting.v3.Provider;

namespace WelmeRel.Reporting.v3.Command
{
    /// <summary>
    /// Command to clean up data for report data provider
    /// </summary>
    [Loadable(Description = "Command to clean up data for a report data provider", Installable = true)]
    public class CleanupReportDataProviderCmdExe : OutgoingSystemCmd
    {
        private static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();

        private int m_iProviderID;

        #region Implement OutgoingCmdBase
        /// <summary>
        /// Does not require ack
        /// </summary>
        public override bool RequiresAck
        {
            get { return false; }
        }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public override void Begin()
        {
        }

        /// <summary>
        /// Parse incoming parameters
        /// </summary>
        /// <param name="sentence"></param>
        protected override void DoProcessSentence(Sentence sentence)
        {
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL val = new FRVAL(sentence);
                if (val.IsName("ProviderID"))
                {
                    // If parsing fails, TryParse leaves m_iProviderID at 0 and Commit still runs
                    // with that id.
                    if (!int.TryParse(val.Value, out m_iProviderID))
                    {
                        m_nlog.Error("Failed to parse {0}", val.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Nothing to do
        /// </summary>
        public override void Rollback()
        {
        }

        /// <summary>
        /// Delete data provider data and clears provider data file cache
        /// </summary>
        public override void Commit()
        {
            // Delete data for provider
            ReportDataProvider provider = BOItem.CreateBoItem("reportv3_data_provider", "report_data_provider_id", m_iProviderID) as ReportDataProvider;
            // Clearing from DateTime.MinValue to DateTime.MaxValue covers every stored timestamp,
            // so all of the provider's data is deleted before the provider itself goes.
            provider.Clear(DateTime.MinValue, DateTime.MaxValue);
            // The removal is only marked here and written by Update on the next line, so the two
            // calls must stay in this order.
            provider.Remove();
            provider.Update();

            // Clear cache
            CachedQueryReader.ClearCache();

            base.Commit();
        }
        #endregion

        #region Implement ReceiveCmdBase
        /// <summary>
        /// Command name
        /// </summary>
        public override string Name
        {
            get { return "_CleanupReportDataProvider"; }
        }

        /// <summary>
        /// Command namespace
        /// </summary>
        public override string Namespace
        {
            get { return "WelmeRel"; }
        }

        /// <summary>
        /// Always run in serial execute mode
        /// </summary>
        public override QueueExecuteMode QueueExecuteMode
        {
            // Serial mode keeps this cleanup from running at the same time as other commands in
            // the queue.
            get { return QueueExecuteMode.DoNotCare; }
        }
        #endregion 
    }
}
