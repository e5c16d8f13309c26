/*
 * Loads report viewers through a SQL DAO and caches the results per application ID and per
 * application definition name for as long as the reader lives. A shared instance comes from
 * GetReader, and ClearSingleton swaps it for one with empty caches. Every load runs the DAO query
 * and then copies ReportViewerInstances into a list while holding a lock on the DAO.
 * GetByApplication falls back on GetByApplicationDefinition when an application has no viewers of
 * its own. GetAll and GetByID always go to the DAO.
 */
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Threading;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Reporting.DAO;

namespace WelmeRel.Online.Reporting
{
    /// <summary>
    /// Reads the report viewers that are installed, per application or per application definition.
    /// </summary>
    public class ReportViewerTypeInstanceReader : TypeInstanceReader
    {
        #region Local variables
        private static ReportViewerTypeInstanceReader m_singleton = new ReportViewerTypeInstanceReader();

        /// <summary>
        /// Entries are never removed, and empty results are cached too, so a viewer installed later
        /// stays unseen until ClearSingleton runs or a new reader is built.
        /// </summary>
        private Dictionary<int, IEnumerable<ReportViewer>> m_cachedDictionaries = new Dictionary<int, IEnumerable<ReportViewer>>();
        /// <summary>
        /// Keyed by the definition name, so two definitions with the same name share one entry.
        /// </summary>
        private Dictionary<string, IEnumerable<ReportViewer>> m_cachedAppDef = new Dictionary<string, IEnumerable<ReportViewer>>();
        private int m_iAppId = 0;
        #endregion Local variables

        #region Constructors
        public ReportViewerTypeInstanceReader()
        {
            // The DAO property casts this object to ReportViewerInstanceReaderDAOSQL, so the
            // factory must return that type or every DAO access throws InvalidCastException.
            DaoBaseObject = (DAOReaderBase)GateDAOFactory.GetDAOFactory().GetReportViewerTypeInstanceReaderDAO();
        }
        #endregion Constructors

        #region Static Methods
        public static ReportViewerTypeInstanceReader GetReader()
        {
            return m_singleton;
        }

        public static void ClearSingleton()
        {
            // Callers that still hold the old instance keep its caches; only later GetReader calls
            // see the new one.
            m_singleton = new ReportViewerTypeInstanceReader();
        }
        #endregion Static Methods

        #region Methods
        /// <summary>
        /// Returns the report viewers of an application. Falls back on the viewers of its application definition.
        /// </summary>
        /// <param name="iAppId">Application ID</param>
        public virtual IEnumerable<ReportViewer> GetByApplication(int iAppId)
        {
            // The cache lock is held through the whole load, so concurrent first calls for
            // different IDs run one after another. With the fallback, locks are taken in the order
            // application cache, definition cache, DAO.
            using (TimedLock.Lock(m_cachedDictionaries))
            {
                IEnumerable<ReportViewer> viewers = null;
                if (m_cachedDictionaries.ContainsKey(iAppId))
                {
                    viewers = m_cachedDictionaries[iAppId];
                }
                else
                {
                    m_iAppId = iAppId;
                    List<ReportViewer> list;
                    using (TimedLock.Lock(DAO))
                    {
                        DAO.LoadByApplication(iAppId);
                        // ReportViewerInstances is enumerated lazily, so the copy must be built
                        // before the DAO lock is released.
                        list = new List<ReportViewer>(ReportViewerInstances);
                    }
                    // The fallback runs only when the application has zero viewers; one viewer of
                    // its own is enough to skip the definition.
                    if (list.Count == 0)
                    {
                        Privitix.Directory.Application application = new Privitix.Directory.Application();
                        application.LoadByID(iAppId);
                        // If no definition matches the application's BOType, the list stays empty
                        // and that empty list is cached for this ID.
                        ApplicationDefinition appDef = ApplicationDefinitionFactory.GetFactory().GetApplicationDefinition(application.BOType);
                        if (appDef != null)
                        {
                            // Both branches of GetByApplicationDefinition return a List, so this
                            // cast succeeds. For example, if application 7 has no viewers and its
                            // definition has three, ID 7 is cached with the same list object as
                            // the definition.
                            list = GetByApplicationDefinition(appDef) as List<ReportViewer>;
                        }
                    }
                    viewers = list;
                    m_cachedDictionaries.Add(iAppId, viewers);
                }
                return viewers;
            }
        }

        /// <summary>
        /// Returns the report viewers of an application definition.
        /// </summary>
        /// <param name="appDef">Application definition</param>
        public virtual IEnumerable<ReportViewer> GetByApplicationDefinition(ApplicationDefinition appDef)
        {
            using (TimedLock.Lock(m_cachedAppDef))
            {
                IEnumerable<ReportViewer> viewers = null;
                // appDef must not be null, because its Name is read here; GetByApplication checks
                // for null before calling.
                if (m_cachedAppDef.ContainsKey(appDef.Name))
                {
                    viewers = m_cachedAppDef[appDef.Name];
                }
                else
                {
                    List<ReportViewer> list;
                    using (TimedLock.Lock(DAO))
                    {
                        DAO.LoadByApplicationDefinition(appDef.Name);
                        list = new List<ReportViewer>(ReportViewerInstances);
                    }
                    viewers = list;
                    m_cachedAppDef.Add(appDef.Name, viewers);
                }
                return viewers;
            }
        }

        public IEnumerable<ReportViewer> GetAll()
        {
            using (TimedLock.Lock(DAO))
            {
                // Nothing is cached here, so each call queries the DAO again.
                DAO.LoadAll();
                // Returns a copy of the loaded viewers, taken while the lock is held.
                return new List<ReportViewer>(ReportViewerInstances);
            }
        }

        public ReportViewer GetByID(int iID)
        {
            ReportViewer viewer = null;
            // Loaded and read under the DAO lock, like the other loads.
            using (TimedLock.Lock(DAO))
            {
                DAO.GetByID(iID);
                foreach (ReportViewer instance in ReportViewerInstances)
                {
                    viewer = instance;
                    break;
                }
            }
            if (viewer == null)
            {
                throw new NotFoundException(string.Format("ReportViwer with ID = {0} was not found in DB", iID));
            }
            return viewer;
        }

        protected override int GetInstanceID(Dictionary<string, object> dicArguments)
        {
            // The value must be a boxed int; a missing key or any other type throws instead of
            // returning an ID.
            return (int)dicArguments["report_viewer_id"];
        }
        #endregion Methods

        #region Properties
        protected IEnumerable<ReportViewer> ReportViewerInstances
        {
            get
            {
                // Loaded instances that are not ReportViewer objects are skipped rather than cast.
                foreach (ILoadable loadable in LoadableInstances)
                {
                    ReportViewer viewer = loadable as ReportViewer;
                    if (viewer != null)
                    {
                        yield return viewer;
                    }
                }
            }
        }

        protected ReportViewerInstanceReaderDAOSQL DAO
        {
            get { return (ReportViewerInstanceReaderDAOSQL)DaoBaseObject; }
        }
        #endregion Properties
    }
}
