/*
 * Runs a report definition's query for one application over a fixed date range, and can first
 * reprocess stale data providers. The constructor fixes the definition, application and period.
 * `Execute` can first ask each provider tied to the query whether that period is dirty and
 * reprocess the dirty ones. It then adds Period and ApplicationID parameters and returns the first
 * table of the query result. The provider list is read once per instance and reused.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Reporting.v3.Provider;
using WelmeRel.Online.Reporting;
using System.Data;

namespace WelmeRel.Reporting.v3
{
    public class ReportDataExecutor
    {
        private ReportDefinition m_definition;
        private int m_iApplicationID;
        private DateTime m_dtFrom;
        private DateTime m_dtTo;

        /// <summary>
        /// Filled on the first read of Providers and then kept, so providers added to the store
        /// later are not picked up by this executor.
        /// </summary>
        private List<ReportDataProvider> m_lstProviders;

        public ReportDataExecutor( ReportDefinition reportDefinition, int iApplicationID, DateTime from, DateTime to )
        {
            m_definition = reportDefinition;
            m_iApplicationID = iApplicationID;
            m_dtFrom = from;
            m_dtTo = to;
        }

        private bool IsProviderDirty( ReportDataProvider provider, ParameterValues parameters )
        {
            return provider.IsPeriodDirty( m_iApplicationID, m_dtFrom, m_dtTo, parameters ).IsDirty;
        }

        private void Process( ParameterValues parameters )
        {
            foreach( ReportDataProvider provider in Providers )
            {
                if (IsProviderDirty(provider, parameters))
                {
                    // A dirty provider is reprocessed over the whole executor period with every
                    // day of the week included, and gets the caller's parameters.
                    provider.Process( new ReportDataProviderContext( new CustomPeriodParameter( m_dtFrom, m_dtTo, DaysInWeek.All ), parameters, m_iApplicationID ) );
                }
            }
        }

        /// <summary>
        /// Executes the report, 
        /// </summary>
        public DataTable Execute( ParameterValues parameters )
        {
            return Execute( parameters, false );
        }

        /// <summary>
        /// Executes the report.
        /// </summary>
        /// <param name="bEnsureData">Forces data refresh before executing.</param>
        public DataTable Execute( ParameterValues parameters, bool bEnsureData )
        {
            if( bEnsureData )
            {
                Process( parameters );
            }
            
            // These two values are added only after any Process call, so provider dirtiness checks
            // and processing see just the caller's parameters.
            parameters.AddParameter( "Period", new CustomPeriodParameter( m_dtFrom, m_dtTo, DaysInWeek.All ) );
            parameters.AddParameter( "ApplicationID", new GenericReportParameter( m_iApplicationID ) );
            // Only the first table of the result set is returned; any further tables are dropped.
            DataTable dt = m_definition.Query.Execute( parameters ).Tables[0];
           
            return dt;
        }

        protected virtual IEnumerable<ReportDataProvider> Providers
        {
            get
            {
                if( m_lstProviders == null )
                {
                    m_lstProviders = new List<ReportDataProvider>(
                        new ReportDataProviderReader().GetByQuery( m_definition.Query ) );
                }

                return m_lstProviders;
            }
        }
    }
}
