/*
 * Finds when tracked data begins for an application, and deletes old reporting data in batches.
 * CleanupInfo loads every type derived from CleanupProvider, picks the track-data provider, loads
 * it for the application and returns the day after its period date, or DateTime.MinValue.
 * ReportDataCleanupProvider.DoExecute deletes report data, then query state, then speed-query
 * store rows up to PeriodDateTime. It pauses briefly after each batch. Progress is shared through
 * two fields: the step total, set before the stages run, and the current step, which each stage
 * advances.
 */
using System;
using System.Collections.Generic;

using WelmeRel.Cleanup;
using Privitix.DAO;
using Privitix.Reflection;
using WelmeRel.Cleanup.Providers;

using NLog;

namespace WelmeRel.Reporting.v3.Cleanup
{
    public class CleanupInfo : ICleanupInfoBinding
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public CleanupInfo()
        {
        }

        /// <summary>
        /// Get cleanup track period start.
        /// </summary>
        public DateTime GetCleanupTrackDate(int iApplicationID)
        {
            try
            {
                TypeCollection providers = new TypeCollection();
                // Every type derived from CleanupProvider is listed here, though only the
                // track-data provider is used below.
                providers.LoadByBaseType(typeof(CleanupProvider));

                foreach (LoadableType loadableType in providers)
                {
                    CleanupProvider cleanupProvider = TypeManager.Load(loadableType) as CleanupProvider;
                    if (cleanupProvider is WelmeRel.Cleanup.Providers.TrackData.TrackDataCleanupProvider)
                    {
                        // Load must run before Period and PeriodDateTime are read, since it fills
                        // them for this application.
                        cleanupProvider.Load(loadableType.ID, iApplicationID); 
                        
                        // A result is returned only when Period is at or past
                        // PeriodHelper.MinAllowed. For example, a PeriodDateTime of 10 January
                        // gives 11 January.
                        if (cleanupProvider.Period.CompareTo(PeriodHelper.MinAllowed) >= 0)
                            return cleanupProvider.PeriodDateTime.AddDays(1);
                        
                        // Only the first track-data provider is checked. If its period is below
                        // the minimum, the search stops and the method returns MinValue.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                m_nlog.Error(ex.Message);
                m_nlog.ErrorException(ex.Message, ex);
            }

            // Reached when no provider qualifies or when an exception was logged and swallowed, so
            // callers get MinValue instead of an exception.
            return DateTime.MinValue;
        }
    }


    /// <summary>
    /// Report data cleanup provider.
    /// </summary>
    [Loadable(Description = "Report data cleanup provider.", Installable = false)]
    public class ReportDataCleanupProvider : WelmeRel.Cleanup.Providers.CleanupProvider
    {
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Counts one progress step per report data provider, one per speed query, and one for the
        /// query-state stage.
        /// </summary>
        private int m_iTotalSteps = 0;
        private int m_iStepCurrent = 0;

        public override string Name
        {
            get { return "Report data"; }
        }

        protected override void DoExecute()
        {
            List<WelmeRel.Reporting.v3.Provider.ReportDataProvider> providers = new List<WelmeRel.Reporting.v3.Provider.ReportDataProvider>(new WelmeRel.Reporting.v3.Provider.ReportDataProviderReader().GetAll());
            List<SpeedQuery> speedQueries = new List<SpeedQuery>(new QueryReader().GetAll<SpeedQuery>());

            // For example, 3 providers and 2 speed queries give 6 steps.
            m_iTotalSteps = providers.Count + speedQueries.Count + 1;

            // The stage order must match the step count, since each stage moves m_iStepCurrent
            // forward from where the last one stopped.
            CleanupReportData(providers);
            CleanupSpeedQueryState();
            CleanupSpeedQueryData(speedQueries);

            // The final call reports the total as reached, whatever the stages left in
            // m_iStepCurrent.
            UpdateProgress(m_iTotalSteps, m_iTotalSteps, string.Format("Deleted reporting data until {0} in {1}", PeriodDateTime.ToShortDateString(), Application.Name));
        }

        protected void CleanupReportData(List<WelmeRel.Reporting.v3.Provider.ReportDataProvider> providers)
        {
            int iCountDeleted = 0;

            foreach (WelmeRel.Reporting.v3.Provider.ReportDataProvider provider in providers)
            {
                UpdateProgress(m_iStepCurrent, m_iTotalSteps, string.Format("Deleting reporting data for provider {0} in {1} until {2}", provider.Name, Application.Name, PeriodDateTime.ToShortDateString()));
                
                int iRemoved = 0;
                int iRemovedTemp = 0;
                const int iRowsToRemoveMax = 250;
                
                // Batches repeat while one removes exactly 250 rows. A shorter batch ends the
                // loop. For example, 600 rows are removed as 250, 250, then 100.
                while ((iRemovedTemp = WelmeRel.Reporting.v3.Provider.ReportDataStoreWriter.RemoveDataByPeriod(ApplicationID, provider.ID, PeriodDateTime, iRowsToRemoveMax)) == iRowsToRemoveMax)
                {
                    iRemoved = iRemoved + iRemovedTemp;

                    System.Threading.Thread.Sleep(11); // Allow other transaction to be inserted into the database,
                }
                // The last, short batch is not added inside the loop, so it is added here.
                iRemoved = iRemoved + iRemovedTemp;
                
                iCountDeleted = iCountDeleted + iRemoved;
                m_iStepCurrent++;
            }

            m_nlog.Info("Deleted {0} report data rows.", iCountDeleted);
        }


        protected void CleanupSpeedQueryState()
        {
            int iCountDeleted = 0;
            int iDeletedTemp = 0;
            const int nRowsToDelete = 1000;

            WelmeRel.Reporting.v3.QueryStateWriter queryStateWriter = new WelmeRel.Reporting.v3.QueryStateWriter();
            UpdateProgress(m_iStepCurrent, m_iTotalSteps, string.Format("Deleting query state in {0} until {1}", Application.Name, PeriodDateTime.ToShortDateString()));

            // The do-while runs at least one batch even when nothing is due. It also sleeps after
            // the final batch.
            do
            {
                iDeletedTemp = queryStateWriter.ClearCheckpoints(ApplicationID, PeriodDateTime, nRowsToDelete);
                iCountDeleted = iCountDeleted + iDeletedTemp;

                System.Threading.Thread.Sleep(11); // Allow other transaction to be inserted into the database,
            }
            while (iDeletedTemp == nRowsToDelete);

            // The whole query-state stage counts as a single progress step.
            m_iStepCurrent++;

            m_nlog.Info("Deleted {0} query state rows.", iCountDeleted);
        }


        protected void CleanupSpeedQueryData(List<SpeedQuery> speedQueries)
        {
            int iCountDeleted = 0;
            int iDeletedTemp = 0;
            const int nRowsToDelete = 1000;

            WelmeRel.Reporting.v3.SpeedQueryDataStore speedQueryDataStore = new WelmeRel.Reporting.v3.SpeedQueryDataStore();
            
            foreach (SpeedQuery speedQuery in speedQueries)
            {
                UpdateProgress(m_iStepCurrent, m_iTotalSteps, string.Format("Deleting query data for speed query {0} in {1} until {2}", speedQuery.Name, Application.Name, PeriodDateTime.ToShortDateString()));
                
                // A failure on one speed query is logged and skipped, and the loop goes on to the
                // next query. Rows deleted before the failure stay counted.
                try
                {
                    do
                    {
                        iDeletedTemp = speedQueryDataStore.Cleanup(speedQuery.Name, speedQuery.Version, ApplicationID, PeriodDateTime, nRowsToDelete);
                        iCountDeleted = iCountDeleted + iDeletedTemp;

                        System.Threading.Thread.Sleep(11); // Allow other transaction to be inserted into the database,
                    }
                    while (iDeletedTemp == nRowsToDelete);
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("Failed to clean up speed query table: " + speedQuery.Name, ex);
                }
                
                // The step advances whether the query succeeded or failed, so the progress total
                // is still reached.
                m_iStepCurrent++;
            }

            m_nlog.Info("Deleted {0} query store rows.", iCountDeleted);
        }

    }
}
