using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Reporting.DAO;
using WelmeRel.Online.DAO;
using Privitix.Reflection;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Report plugin that presents data to user
    /// </summary>
    [BaseType(Description = "Plugin Report base class")]
    public abstract class ReportViewer : TypeInstance, IReportViewer
    {
        #region Fields
        /// <summary>
        /// Base for report viewer plugins. Each instance is backed by a report viewer DAO created
        /// in the constructor.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        private int m_iAppId;
        #endregion

        /// <summary>
        /// Source of reports
        /// </summary>
        public abstract ReportSource Source { get; }

        /// <summary>
        /// Name displayed in selecton menu.
        /// </summary>
        protected abstract String InstallName { get; }

        /// <summary>
        /// The Description displayed in selecton menu.
        /// </summary>
        public abstract String InstallDescription { get; }

        /// <summary>
        /// Application definitions that have reporting views
        /// </summary>
        public abstract IEnumerable<Type> SupportedApplicationDefinitions { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ReportViewer()
            : base()
        {
            // The factory's DAO is cast to DAOBase so it can be attached; the DAO property later
            // casts it back to ReportViewerDAOSQL.
            this.SetDaoObject((Privitix.DAO.DAOBase)GateDAOFactory.GetDAOFactory().GetReportViewerDAO());
        }

        #region Accessors
        /// <summary>
        /// Get or Set the name to this instance.
        /// </summary>
        public string Name
        {
            get { return this.DAO.Name; }
            set { this.DAO.Name = value; }
        }
        /// <summary>
        /// Get or Set the description to this instance.
        /// </summary>
        public String Description
        {
            get { return this.DAO.Description; }
            set { this.DAO.Description = value; }
        }
        /// <summary>
        /// Get the type of the viewer.
        /// </summary>
        public abstract ViewerType Type { get; }
        /// <summary>
        /// Get the application id
        /// </summary>
        protected int ApplicationId
        {
            get
            {
                return m_iAppId;
            }
        }
        #endregion

        /// <summary>
        /// Load this ReportViewer by this type.
        /// </summary>
        public virtual void Load()
        {
            this.DAO.LoadByType(this.GetType());
        }
        /// <summary>
        /// Loads the data for this plugin from its <see cref="LoadableType"/>.
        /// </summary>
        /// <param name="args"> The <see cref="LoadableType "/> for this Plugin. </param>
        public override void Load(LoadableType args)
        {
            // application_id is optional in the loadable type; without it ApplicationId stays 0.
            if (args.ContainsField("application_id"))
            {
                m_iAppId = args.GetInteger("application_id");
            }
            base.Load(args);
        }
        /// <summary>
        /// Installs itself into the database.
        /// </summary>
        /// <param name="loadableType"> Passed in <see cref="LoadableType"/>. </param>
        public override void Install(LoadableType loadableType)
        {
            this.DAO.Name = this.InstallName;
            this.DAO.Description = this.InstallDescription;
            this.DAO.Type = this.Type;
            this.DAO.TypeID = loadableType.ID;

            ((Privitix.DAO.DAOBase)this.DAO).Update();

            //Update supported reporting types for every application definition.
            ApplicationDefinitionWriter appWriter = new ApplicationDefinitionWriter();
            // The writer must be loaded before definitions are added so the final update runs
            // against its current state.
            appWriter.Load();
            ApplicationDefinition appDef;
            foreach (Type value in this.SupportedApplicationDefinitions)
            {
                appDef = ApplicationDefinitionFactory.GetFactory().ResolveApplicationDefinition(value);
                if (appDef != null)
                {
                    appDef.AddReportViewer(this);
                    appWriter.Add(appDef);
                }
            }
            ((Privitix.DAO.BOBase)appWriter).Update();
        }

        /// <summary>
        /// What <see cref="ApplicationDefinition">ApplicationDefinitions</see> this report is dependent on.
        /// </summary>
        public override List<Type> Dependencies
        {
            get
            {
                // A new list is returned each time, so callers may change it without touching the
                // plugin.
                return new List<Type>(this.SupportedApplicationDefinitions);
            }
        }
        protected ReportViewerDAOSQL DAO
        {
            get
            {
                return (ReportViewerDAOSQL)this.DaoBaseObject;
            }
        }
    }
    /// <summary>
    /// Html based reporting which renders hosted <c>html</c> files.
    /// </summary>
    public abstract class HtmlReportViewer : ReportViewer
    {
        /// <summary>
        /// The relative path to the report file
        /// </summary>
        public abstract string ReportFilePath { get; }

        /// <summary>
        /// Get the type of the viewer.
        /// </summary>
        public override ViewerType Type
        {
            get { return ViewerType.Html; }
        }

        /// <summary>
        /// The location or URI in .net language of the reports.
        /// <see cref="System.Uri"/>
        /// </summary>
        public virtual string ReportBasePath
        {
            // The application-relative root that ReportFilePath is expected to be combined with.
            get { return "~/Reports/"; }
        }
    }
}
