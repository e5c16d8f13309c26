/*
 * Describes a report definition (scope, name, description, query, table layout, state, template
 * guid), builds Report objects from it and validates that a query's data providers are typed. When
 * a definition is enabled or disabled for a role tag writer, `ProviderSyncronizer.Sync` sets up a
 * one-shot handler that reschedules providers on the writer's next Updating event. The template
 * merge or unmerge then runs at once. Scheduling keeps providers reachable through the tag's
 * reports and definitions and cancels the rest for that application. Template work happens only
 * for master writers with a non-empty partial template guid.
 */
using WelmeRel.Online.Reporting;
using System;
using System.Collections.Generic;
using WelmeRel.Reporting.v3.Provider;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.DAO;
using Privitix.Validation;
using Privitix.Serialization;
using Privitix;

using NLog;

namespace WelmeRel.Reporting.v3
{
    /// <summary>
	/// Representation of a report definition.
	/// </summary>
    [SerializeAttribute]
    public class ReportDefinition : IBORepresentation, IEnabledChangedListener
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        private int m_iID;
        private string m_strName;
        private string m_strScope;
        private string m_strDescription;
        private Query m_query;
        private TableDefinition m_tableDefinition;
        private bool m_readOnly;
        private string m_strState;
        private Guid m_guidAppTemplate;

        /// <summary>
        /// Creates a ReportDefinition.
        /// </summary>
        public ReportDefinition(string strScope, string strName, string strDescription,
            Query query)
            : this(0, strScope, strName, strDescription, query, 
                TableDefinition.CreateFromQuery(query), false, "ok", Guid.Empty)
        {
        }

        /// <summary>
        /// Creates a ReportDefinition.
        /// </summary>
        public ReportDefinition(string strScope, string strName, string strDescription,
            Query query, TableDefinition tableDefinition)
            : this(0, strScope, strName, strDescription, query, tableDefinition, false, "ok", Guid.Empty)
        {
        }

        /// <summary>
        /// Creates a ReportDefinition.
        /// </summary>
        internal ReportDefinition( int iID, string strScope, string strName, string strDescription,
            Query query, TableDefinition tableDefinition, bool readOnly, string strState, Guid appTemplate )
        {
            // Only the table definition and name are checked here; scope, description and query
            // may be null, and a null query makes IsEmpty true.
            if( tableDefinition == null )
                throw new ArgumentNullException( "tableDefinition", "tableDefinition is null." );

            if( String.IsNullOrEmpty( strName ) )
                throw new ArgumentException( "name is null or empty.", "name" );

            // ID is 0 for definitions built through the public constructors, which also set state
            // "ok", not read-only and an empty template guid.
            m_iID = iID;
            m_strScope = strScope;
            m_strName = strName;
            m_strState = strState;
            m_strDescription = strDescription;
            m_query = query;
            m_tableDefinition = tableDefinition;
            m_readOnly = readOnly;
            m_guidAppTemplate = appTemplate;
        }

        /// <summary>
        /// Creates a new instance of <see cref="Report"/>.
        /// </summary>
        /// <param name="strName">The report name.</param>
        /// <param name="application">The report application.</param>
        /// <param name="reportOptions">The report options.</param>
        public Report CreateReport( string strName, Application application, ReportOptions reportOptions )
        {
            // The name doubles as the description, and no template guid is passed.
            return CreateReport( strName, strName, application, reportOptions, default(Guid) );
        }

        /// <summary>
        /// Creates a new instance of <see cref="Report"/>.
        /// </summary>
        /// <param name="strName">The report name.</param>
        /// <param name="strDescription">The report description.</param>
        /// <param name="application">The report application.</param>
        /// <param name="reportOptions">The report options.</param>
        public Report CreateReport(string strName, string strDescription, Application application, ReportOptions reportOptions, Guid appTemplate)
        {
            // The report receives this definition's query, table definition, ID and name together
            // with the caller's name, description, application and options.
            if( application == null )
                throw new ArgumentNullException( "application", "application is null." );

            if( reportOptions == null )
                throw new ArgumentNullException( "reportOptions", "reportOptions is null." );

            return new Report( strName, strDescription, Query, TableDefinition, ID, Name, application, reportOptions, default(Guid) );
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="ReportDefinition"/> is readonly.
        /// </summary>
        public bool ReadOnly
        {
            get { return m_readOnly; }
            set { m_readOnly = value; }
        }

        public string State
        {
            get { return m_strState; }
        }

        public Type RepresentingBOType
        {
            // The writer type is reported as the business object type; the same type name keys the
            // template lookups in ProviderSyncronizer.
            get { return typeof( ReportDefinitionWriter ); }
        }

        /// <summary>
        /// Gets a value indicating whether the report definitio is empty or not.
        /// </summary>
        public bool IsEmpty
        {
            get { return Query == null; }
        }
        
        /// <summary>
        /// Gets the ID of the report definition.
        /// </summary>
        [SerializeAttribute( "id" )]
        public int ID
        {
            get { return m_iID; }
            // Only code in this assembly can set the ID, for example once a stored definition has
            // been loaded or saved.
            internal set { m_iID = value; }
        }

        /// <summary>
        /// Gets or sets the name of the report.
        /// </summary>
        [SerializeAttribute]
        public string Name
        {
            get { return m_strName; }
            set
            {
                // An empty name is rejected here just as in the constructor.
                if( String.IsNullOrEmpty( value ) )
                    throw new ArgumentException( "value is null or empty.", "value" );

                m_strName = value;
            }
        }

        /// <summary>
        /// Gets or sets the scope ID, used for application integration.
        /// </summary>
        public string ScopeID
        {
            get { return m_strScope; }
            set
            {
                // The setter rejects null or empty scopes, although the constructor accepts any
                // value.
                if( String.IsNullOrEmpty( value ) )
                    throw new ArgumentException( "value is null or empty.", "value" );

                m_strScope = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the report.
        /// </summary>
        [SerializeAttribute]
        public string Description
        {
            get { return m_strDescription; }
            set { m_strDescription = value; }
        }

        /// <summary>
        /// Gets the Query associated with the report.
        /// </summary>
        public Query Query
        {
            get 
            { 
                return m_query; 
            }
        }

        /// <summary>
        /// Gets the <see cref="TableDefinition"/> for the report data.
        /// </summary>
        public TableDefinition TableDefinition
        {
            get { return m_tableDefinition; }
        }

        /// <summary>
        /// Gets the partial template guid.
        /// </summary>
        public Guid AppTemplate
        {
            get { return m_guidAppTemplate; }
        }

        /// <summary>
		/// IEnabledChangedListener implementation.
		/// </summary>
		public void OnEnable( RoleTagWriter rtw )
		{
            // Sync only attaches a handler that runs on the writer's next Updating event, while
            // the template merge below runs immediately.
            ProviderSyncronizer.Sync(rtw);
            ProviderSyncronizer.MergeApplicationTemplates(rtw, AppTemplate, ID);
		}

		/// <summary>
		/// IEnabledChangedListener implementation.
		/// </summary>
		public void OnDisable( RoleTagWriter rtw )
		{
            ProviderSyncronizer.Sync(rtw);
            // As with enabling, provider scheduling is deferred; the unmerge is skipped while
            // reports built from this definition still exist in the application.
            ProviderSyncronizer.UnmergeApplicationTemplates(rtw, AppTemplate, ID);
		}

        /// <summary>
        /// Checks the query passed in, not this definition's own Query, and runs lazily: nothing
        /// happens until the result is enumerated. Each SQL parameter gets an untyped placeholder,
        /// `WithParameterType` applies types from the query, and every provider linked to the query
        /// is asked whether those values are typed. Each provider that fails yields one error.
        /// </summary>
        public IEnumerable<ValidationError> Validate(Query query)
        {
            if (query == null)
            {
                yield return new ValidationError("Report has no Query");
                // With no query there is nothing to check further, so exactly one error is
                // produced.
                yield break;
            }

            ParameterValues paramValues = new ParameterValues();
            foreach (ReportSqlParameter rsp in query.Parameters)
            {
                paramValues.AddParameter(rsp.Name, new GenericReportParameter());
            }

            paramValues = paramValues.WithParameterType(query);

            foreach (ReportDataProvider provider in
                    new ReportDataProviderReader().GetByQuery(query))
            {
                List<String> missingTypes;
                if (!provider.IsTyped(paramValues, out missingTypes))
                {
                    String strMissingTypes = String.Empty;
                    // Each missing name is quoted and followed by a space, so the list ["From",
                    // "To"] becomes "\"From\" \"To\" ".
                    missingTypes.ForEach(delegate(String tParam) { strMissingTypes += "\"" + tParam + "\" "; });
                    yield return new ValidationError("Report must have a typed parameter. Missing parameter type(s): " + strMissingTypes); 
                }
            } 
        }
    }


    /// <summary>
    /// Static helpers that keep provider scheduling and partial application templates in line with
    /// a master role tag. They share one lock-protected map of pending handlers.
    /// </summary>
    public class ProviderSyncronizer
    {
        /// <summary>
        /// "Merges" a template (append xml as similar XmlNodes to the master one)   
        /// </summary>
        public static void MergeApplicationTemplates(RoleTagWriter rtw, Guid partialTemplateGuid, int iReportDefinitionID)
        {
            // This report is enabled to a template and we need to merge some of the content 
            if (rtw.Kind == RoleTagKind.Master && partialTemplateGuid != Guid.Empty)
            {
                // Reached only for master writers with a non-empty partial guid; an unknown guid
                // throws instead of merging nothing.
                Privitix.Templating.TemplateManager tempMgr = new Privitix.Templating.TemplateManager();
                // Merge Application's settings
                Privitix.Templating.TemplateBag partialTemplate = tempMgr.GetTemplateByGuid(partialTemplateGuid);

                if (partialTemplate == null)
                    throw new Exception(string.Format("Report Partial Application Template {0} was not found", partialTemplateGuid));

                // Only the Id of the partial template is important to us...
                Application srcTemplate = (Application)BOItem.CreateBoItem("applications",
                                                                            "application_id",
                                                                            partialTemplate.ObjectID);

                // The source is the application recorded on the partial template, and the
                // destination is the writer's application.
                Application dstTemplate = (Application)BOItem.CreateBoItem("applications",
                                                                            "application_id",
                                                                            rtw.ApplicationID);

                Privitix.Templating.TemplateBag templateBag = tempMgr.GetTemplateByObject(iReportDefinitionID, typeof(ReportDefinitionWriter).FullName);

                // The third argument is the guid of the template bound to this report definition,
                // or Guid.Empty when there is none.
                tempMgr.Merge(srcTemplate, dstTemplate, templateBag != null ? templateBag.TemplateGuid : Guid.Empty);
            }
        }

        /// <summary>
        /// "Unmerges" a template (remove partial XmlNodes from the master)         
        /// </summary>
        public static void UnmergeApplicationTemplates(RoleTagWriter rtw, Guid partialApplicationGuid, int iReportDefinitionID)
        {
            // This report is disabled due to a template and we need to merge som of the content 
            if (rtw.Kind == RoleTagKind.Master && partialApplicationGuid != Guid.Empty)
            {
                // Template content is removed only when no report built from this definition
                // remains in the application, so content still in use stays merged.
                List<Report> existingReports = new List<Report>(new ReportReader().GetByReportDefinitionAndApplication(iReportDefinitionID, rtw.ApplicationID));
                if (existingReports.Count == 0)
                {
                    // Merge Application's settings
                    WelmeRel.Online.Templating.TemplateManager tempMgr = new WelmeRel.Online.Templating.TemplateManager();

                    Privitix.Templating.TemplateBag partialTemplate = tempMgr.GetTemplateByGuid(partialApplicationGuid);

                    if (partialTemplate == null)
                        throw new Exception(string.Format("Report partial template {0} was not found", partialApplicationGuid));

                    // Only the Id of the partial template is important to us...
                    Application srcTemplate = (Application)BOItem.CreateBoItem("applications",
                                                                                "application_id",
                                                                                partialTemplate.ObjectID);

                    Application dstTemplate = (Application)BOItem.CreateBoItem("applications",
                                                                                "application_id",
                                                                                rtw.ApplicationID);

                    Privitix.Templating.TemplateBag templateBag = tempMgr.GetTemplateByObject(iReportDefinitionID, typeof(ReportDefinitionWriter).ToString());
                    // This mirrors MergeApplicationTemplates: same source and destination
                    // applications and the same bound-template guid lookup, but the partial
                    // content is removed instead.
                    tempMgr.RemovePartialTemplateMerge(srcTemplate, dstTemplate, templateBag != null ? templateBag.TemplateGuid : Guid.Empty);
                }
            }
        }

        /// <summary>
        /// Guards m_pendingHandlers, which is shared by every caller of Sync and by handlers firing
        /// on any thread.
        /// </summary>
        private static readonly object m_syncLock = new object();
        /// <summary>
        /// Holds the pending Updating handler for each writer; while one is attached, further Sync
        /// calls for that writer add nothing.
        /// </summary>
        private static readonly Dictionary<RoleTagWriter, EventHandler> m_pendingHandlers =
            new Dictionary<RoleTagWriter, EventHandler>();
        /// <summary>
        /// Has no effect for non-master writers. For a master writer, at most one handler is
        /// pending at a time, so repeated Enable or Disable calls before the writer updates
        /// collapse into one provider sync.
        /// </summary>
        public static void Sync(RoleTagWriter rtw)
        {
            if (rtw.Kind == RoleTagKind.Master)
            {
                lock (m_syncLock)
                {
                if( !m_pendingHandlers.ContainsKey(rtw) )
                {
                    // Declared as null first so the anonymous method can refer to itself and
                    // unsubscribe after running once.
                    EventHandler onUpdating = null;
                    onUpdating = delegate(object sender, EventArgs e)
                                    {
                                        try
                                        {
                                            // A writer marked for removal cancels scheduling for
                                            // every provider in the application, not just the
                                            // inactive ones.
                                            bool bCancelAll = rtw.IsMarkedForRemoval;
                                            SyncProviders( (RoleTag)rtw.ToTag(), bCancelAll );
                                        }
                                        finally
                                        {
                                            rtw.Updating -= onUpdating;
                                            lock (m_syncLock)
                                            {
                                                // The lock is taken again because the handler runs
                                                // later, outside the lock held by Sync.
                                                m_pendingHandlers.Remove(rtw);
                                            }
                                        }
                                    };

                    m_pendingHandlers.Add(rtw, onUpdating);
                    rtw.Updating += onUpdating;
                }
                }
            }
        }

        /// <summary>
        /// Loads every stored provider as the candidate set, so providers unrelated to this
        /// application are cancelled for it if they are scheduled.
        /// </summary>
        public static void SyncProviders( RoleTag masterRole, bool bCancelAll )
        {
            List<ReportDataProvider> providerSource = 
                new List<ReportDataProvider>( new ReportDataProviderReader().GetAll() );

            SyncProviders( masterRole, bCancelAll, providerSource );
        }

        /// <summary>
        /// The candidate list is copied so the caller's list is not changed. With bCancelAll, every
        /// candidate is cancelled without checking IsScheduled. Otherwise, active providers that
        /// are not yet scheduled get scheduled and are struck from the copy by ID. The remaining
        /// candidates are cancelled only if scheduled. Example: candidates {1,2,3} and active {2}
        /// mean that 2 is scheduled if needed, and 1 and 3 are cancelled if scheduled.
        /// </summary>
        public static void SyncProviders(RoleTag masterRole, bool bCancelAll, List<ReportDataProvider> providerSource)
        {
            List<ReportDataProvider> lstInactiveProviders = 
                new List<ReportDataProvider>( providerSource );

            if( bCancelAll )
            {
                foreach( ReportDataProvider provider in lstInactiveProviders )
                {
                    provider.CancelScheduling( masterRole.ApplicationID );
                }
            }
            else
            {
                foreach( ReportDataProvider provider in GetActiveProviders( masterRole ) )
                {
                    if (!provider.IsScheduled(masterRole.ApplicationID, true))
                    {
                        provider.Schedule(masterRole.ApplicationID);
                    }

                    // Matching is by ID rather than by reference, since the active and candidate
                    // lists come from separate reader calls.
                    lstInactiveProviders.RemoveAll( 
                        delegate( ReportDataProvider p )
                        {
                            return ( p.ID == provider.ID );
                        } );
                }

                foreach( ReportDataProvider provider in lstInactiveProviders )
                {
                    if( provider.IsScheduled( masterRole.ApplicationID, false ) )
                    {
                        provider.CancelScheduling( masterRole.ApplicationID );
                    }
                }
            }
        }

        /// <summary>
        /// Gets the report data providers for the specified <seealso cref="RoleTag"/>.
        /// </summary>
        /// <param name="tag">
        /// Master tag.
        /// </param>
        /// <returns>
        /// Returns a non <seealso cref="List{T}"/> of report data providers.
        /// The list is empty in case no providers were found.
        /// </returns>
        private static List<ReportDataProvider> GetActiveProviders( RoleTag tag )
        {
            // A definition counts as active if a report the tag may view uses it, or if the tag
            // carries a _CreateReport access restriction for its ID. The providers of each active
            // definition's query are collected without duplicates; the list is empty when nothing
            // qualifies.
            List<ReportDataProvider> lstProviders = 
                new List<ReportDataProvider>();

            ReportDataProviderReader reportDataProviderReader = 
                new ReportDataProviderReader();

            // Collect all report definitions for the application
            List<Query> lstQueries = new List<Query>();

            ReportDefinitionReader reportDefinitionReader =
                new ReportDefinitionReader();

            List<int> lstDefIDs = new List<int>();

            // Reports are considered only when the tag holds the _ViewReport privilege; reports
            // with a _ViewReport restriction on their own ID are skipped.
            if (tag.Privileges.Contains(new Privilege("_ViewReport")))
            {
                foreach (Report report in new ReportReader().GetByApplication(tag.ApplicationID))
                {
                    if (!tag.ContainsAccessRestriction("_ViewReport", report.ID))
                    {
                        // Several reports can share one definition, so IDs are stored once.
                        if (!lstDefIDs.Contains(report.ReportDefinitionID))
                            lstDefIDs.Add(report.ReportDefinitionID);
                    }
                }
            }

            foreach (ReportDefinition def in reportDefinitionReader.GetByApplication(tag.ApplicationID))
            {
                if (tag.ContainsAccessRestriction("_CreateReport", def.ID) ||
                    lstDefIDs.Contains(def.ID))
                {
                    // Definitions without a query contribute nothing, and queries already
                    // collected are not added again.
                    if (def.Query != null && !lstQueries.Contains(def.Query))
                    {
                        lstQueries.Add(def.Query);
                    }
                }
            }

            foreach( Query q in lstQueries )
            {
                foreach( ReportDataProvider provider in reportDataProviderReader.GetByQuery( q ) )
                {
                    // One provider can serve several queries, so it is kept once by ID.
                    if( lstProviders.Exists( delegate(ReportDataProvider p) { return p.ID == provider.ID; } ) == false )
                    {
                        lstProviders.Add( provider );
                    }
                }
            }

            return lstProviders;
        }
    }
}
