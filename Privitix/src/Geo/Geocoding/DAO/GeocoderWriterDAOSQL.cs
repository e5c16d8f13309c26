/*
 * Holds one geocoder row with its ordered providers and its linked application ids in a DataSet,
 * and writes changes back through the DAO base. LoadByID or LoadByName clear local state and then
 * fill the geocoder, geocoder_provider and geocoder_application tables. Both refuse to load when a
 * provider's loadable type is flagged deleted. Providers and ApplicationIds are read from the
 * database on first access and then edited in memory. Update matches the table rows against those
 * lists, inserting, renumbering or deleting rows, then saves and resets both lazy flags so the
 * next access reloads.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;
using Privitix.Configuration;
using Privitix.Threading;
using Privitix.Directory;
using Privitix.Collections;
using Privitix.Reflection;

using NLog;
#endregion

namespace Privitix.Geo.Geocoding.DAO
{
    public abstract class GeocoderWriterDAOSQL : DAOItem
    {
        #region Private Member Variables
        /// <summary>
        /// Built once in m_LoadUnloadedGeocoderProviders, it lists the registered types whose base
        /// type is GeocoderProvider.
        /// </summary>
        private TypeCollection m_typeCollectionGeocoderProvider;
        private List<GeocoderProvider> m_lstGeocoderProviders = new List<GeocoderProvider>();
        private List<int> m_lstApplicationIds = new List<int>();
        /// <summary>
        /// These flags are set on first access of Providers and ApplicationIds, so later accesses
        /// return the edited in-memory list. m_Clear and Update clear them again.
        /// </summary>
        private bool m_bIsGeocoderProvidersLoaded = false;
        private bool m_bIsApplicationIdsLoaded = false;
        #endregion
        #region Constructors and Destructor
        /// <summary>
        /// The geocoder table is passed to the base, and the three child tables are registered
        /// beside it.
        /// </summary>
        public GeocoderWriterDAOSQL()
            : base("geocoder")
        {
            AddTable("geocoder_provider");
            AddTable("loadable_type");
            AddTable("geocoder_application");

            // A negative seed and step give new provider rows the temporary ids -1, -2 and so on.
            // These stay apart from the positive ids loaded from the database.
            DataSet.Tables["geocoder_provider"].Columns["geocoder_provider_id"].AutoIncrement = true;
            DataSet.Tables["geocoder_provider"].Columns["geocoder_provider_id"].AutoIncrementSeed = -1;
            DataSet.Tables["geocoder_provider"].Columns["geocoder_provider_id"].AutoIncrementStep = -1;

            // The relations are added with createConstraints false, so child rows are linked
            // without foreign key rules being enforced inside the DataSet.
            DataSet.Relations.Add("geocoder_provider", DataSet.Tables["geocoder"].Columns["geocoder_id"], DataSet.Tables["geocoder_provider"].Columns["geocoder_id"], false);
            DataSet.Relations.Add("loadable_type", DataSet.Tables["geocoder_provider"].Columns["type_id"], DataSet.Tables["loadable_type"].Columns["type_id"], false);
            DataSet.Relations.Add("geocoder_application", DataSet.Tables["geocoder"].Columns["geocoder_id"], DataSet.Tables["geocoder_application"].Columns["geocoder_id"], false);
        }
        #endregion
        #region Public Properties
        public List<int> ApplicationIds
        {
            get
            {
                // For a new, unsaved geocoder nothing is read, and the list holds only ids added
                // in memory.
                if (!m_bIsApplicationIdsLoaded && !IsBaseNew)
                {
                    m_lstApplicationIds.Clear();
                    // The join goes into a scratch table so the rows of geocoder_application,
                    // which Update matches against, stay as loaded. The scratch table is removed
                    // after reading.
                    DataSet.Tables.Add("app_temp_table");
                    Fill("SELECT * FROM geocoder gc JOIN geocoder_application gca ON gc.geocoder_id=gca.geocoder_id WHERE gc.geocoder_id=" + ID, "app_temp_table");
                    foreach (DataRow dr in DataSet.Tables["app_temp_table"].Rows)
                    {
                        m_lstApplicationIds.Add(GetInteger("application_id", dr));
                    }

                    DataSet.Tables.Remove("app_temp_table");
                }
                m_bIsApplicationIdsLoaded = true;
                return m_lstApplicationIds;
            }
        }

        public string Name
        {
            get
            {
                return GetString("name");
            }
            set
            {
                SetString("name", value);
            }
        }
        public string Description
        {
            get
            {
                return GetString("description");
            }
            set
            {
                SetString("description", value);
            }
        }
        private Dictionary<string, PropertyItem> m_PropertyItems = new Dictionary<string, PropertyItem>();
        public Dictionary<string, PropertyItem> Properties
        {
            get
            {
                return m_PropertyItems;
            }
            set
            {
                m_PropertyItems = value;
            }
        }
        public List<GeocoderProvider> Providers
        {
            get
            {
                if (!m_bIsGeocoderProvidersLoaded && !IsBaseNew)
                {
                    m_lstGeocoderProviders.Clear();

                    // The provider rows are refilled from a join with loadable_type ordered by
                    // priority, so a provider's list index equals its saved priority. The joined
                    // type columns are what m_DataRowToGeocoderProvider reads.
                    Fill("SELECT * FROM geocoder_provider gcp JOIN loadable_type lt ON lt.type_id = gcp.type_id WHERE gcp.geocoder_id = " + ID + " ORDER BY gcp.priority ASC", "geocoder_provider");

                    foreach (DataRow dr in DataSet.Tables["geocoder_provider"].Rows)
                    {
                        GeocoderProvider geocProv = m_DataRowToGeocoderProvider(dr);
                        m_lstGeocoderProviders.Add(geocProv);
                    }
                }
                m_bIsGeocoderProvidersLoaded = true;
                return m_lstGeocoderProviders;
            }
        }
        /// <summary>
        /// Copies the type and provider columns of a joined row into a dictionary, with
        /// provider_url only when it is not NULL. It wraps the dictionary in a LoadableType with
        /// the row's geocoder id and has TypeManager create the provider.
        /// </summary>
        private GeocoderProvider m_DataRowToGeocoderProvider(DataRow dr)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            dic.Add("type_id", GetInteger("type_id", dr));
            dic.Add("assembly_name", GetString("assembly_name", dr));
            dic.Add("type_name", GetString("type_name", dr));
            dic.Add("type_description", GetString("type_description", dr));
            dic.Add("base_type_name", GetString("base_type_name", dr));
            dic.Add("base_type_description", GetString("base_type_description", dr));
            dic.Add("geocoder_provider_id", GetInteger("geocoder_provider_id", dr));
            if (!IsDBNull(dr, "provider_url"))
            {
                dic.Add("provider_url", GetString("provider_url", dr));
            }

            LoadableType loadableType = new LoadableType(dic, GetInteger("geocoder_id", dr));

            return (GeocoderProvider)TypeManager.Load(loadableType);
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Saves the geocoder and brings its provider and application link rows into line with the
        /// in-memory lists. A deleted row is saved with nothing else.
        /// </summary>
        public override void Update()
        {
            // A new geocoder row is added to its table and saved before any child rows are built
            // from ID.
            if (IsBaseNew)
            {
                DataSet.Tables["geocoder"].Rows.Add(BaseDataRow);
                base.Update();
            }
            if (BaseDataRow.RowState == DataRowState.Deleted)
            {
                //Only delete nothing more to save
                base.Update();
            }
            else
            {   //Load all geocoder providers
                // This first access of Providers also fills geocoder_provider with the saved rows
                // if it was not done yet, so the loop below has rows to compare.
                m_LoadUnloadedGeocoderProviders();
                //Update geocoder providers
                List<GeocoderProvider> lstUpdated = new List<GeocoderProvider>();
                // Each saved provider row whose Id is in the list gets its list index as priority
                // plus the current Url, and unmatched rows are deleted. For example, list [B, A]
                // over rows A (priority 0) and B (priority 1) rewrites A to 1 and B to 0.
                foreach (DataRow dr in DataSet.Tables["geocoder_provider"].Rows)
                {
                    bool bDelete = true;
                    int gcpID = GetInteger("geocoder_provider_id", dr);
                    for (int i = 0; i < Providers.Count; i++)
                    {
                        GeocoderProvider gcp = Providers[i];
                        if (gcp.Id == gcpID)
                        {
                            SetInteger(dr, "priority", i);
                            SetString(dr, "provider_url", gcp.Url);
                            lstUpdated.Add(gcp);
                            bDelete = false;
                        }
                    }
                    if (bDelete)
                    {
                        dr.Delete();
                    }
                }
                for (int i = 0; i < Providers.Count; i++)
                {
                    GeocoderProvider gcp = Providers[i];
                    // A provider with no matching row gets a new row with a temporary negative id
                    // and its list index as priority.
                    if (!lstUpdated.Contains(gcp))//New
                    {
                        DataRow insRow = DataSet.Tables["geocoder_provider"].NewRow();
                        SetInteger(insRow, "type_id", gcp.TypeId);
                        SetInteger(insRow, "priority", i);
                        SetInteger(insRow, "geocoder_id", ID);
                        if (gcp.Url != null)
                        {
                            SetString(insRow, "provider_url", gcp.Url);
                        }
                        DataSet.Tables["geocoder_provider"].Rows.Add(insRow);
                    }
                }

                //Delete connections between tables geocoder_application and geocoder
                foreach (DataRow dr in DataSet.Tables["geocoder_application"].Rows)
                {
                    // A row whose application id is gone from the list is deleted. Each id that
                    // already has a row is removed from the list, every copy of it, so the add
                    // loop below sees only new ids.
                    int appId = GetInteger("application_id", dr);
                    if (!ApplicationIds.Contains(appId))
                    {
                        dr.Delete();
                    }
                    while (ApplicationIds.Contains(appId))
                    {
                        ApplicationIds.Remove(appId);
                    }
                }
                //add
                List<int> lstDone = new List<int>();
                // lstDone skips repeated ids so each new application gets one row.
                foreach (int appId in ApplicationIds)
                {
                    if (lstDone.Contains(appId))
                    {
                        continue;
                    }
                    DataRow drGA = DataSet.Tables["geocoder_application"].NewRow();
                    SetInteger(drGA, "geocoder_id", ID);
                    SetInteger(drGA, "application_id", appId);
                    DataSet.Tables["geocoder_application"].Rows.Add(drGA);
                    lstDone.Add(appId);
                }
                base.Update();
                // ApplicationIds was trimmed above, so both lists are marked to reload from the
                // database on next access.
                m_bIsGeocoderProvidersLoaded = false;
                m_bIsApplicationIdsLoaded = false;
            }
        }
        /// <summary>
        /// Only inserts into the geocoder table reach the base handler, and child row inserts are
        /// not passed on.
        /// </summary>
        protected override void OnRowInserted(System.Data.Common.RowUpdatedEventArgs e)
        {
            if (e.Row.Table.TableName == "geocoder")
            {
                base.OnRowInserted(e);
            }
        }
        /// <summary>
        /// A provider with TypeId 0 was built in code, not loaded, so it is swapped for an instance
        /// loaded from the matching registered type by full type name, which takes over the
        /// original's Url. If no type matches, the original stays in place.
        /// </summary>
        private void m_LoadUnloadedGeocoderProviders()
        {
            if (m_typeCollectionGeocoderProvider == null)
            {
                m_typeCollectionGeocoderProvider = new TypeCollection();
                m_typeCollectionGeocoderProvider.LoadByBaseType(typeof(GeocoderProvider));
            }
            //prepare
            for (int i = 0; i < Providers.Count; i++)
            {
                GeocoderProvider gcpOld = Providers[i];
                if (gcpOld.TypeId == 0)
                {
                    //Search for type
                    foreach (LoadableType loadableType in m_typeCollectionGeocoderProvider)
                    {
                        if (loadableType.TypeName == gcpOld.GetType().FullName)
                        {
                            GeocoderProvider gcpNew = (GeocoderProvider)TypeManager.Load(loadableType);
                            gcpNew.Url = gcpOld.Url;
                            gcpOld = gcpNew;                                                       
                            break;
                        }
                    }
                    Providers[i] = gcpOld;
                }

            }
        }
        #region Write, Load and Delete data
        /// <summary>
        /// Clears the tables and cached lists, then throws NotFoundException if any provider type
        /// of that name's geocoder is flagged deleted. If no geocoder has the name, iID stays -1
        /// and the child queries run with that id.
        /// </summary>
        public void LoadByName(string strName)
        {
            DataSet.Tables["geocoder_application"].Clear();
            DataSet.Tables["geocoder_provider"].Clear();
            DataSet.Tables["geocoder"].Clear();
            m_Clear();
            long numProvidersMarkedDeleted = CheckNumGeocoderProvidersMarkedDeleted(strName);
            if (numProvidersMarkedDeleted > 0)
            {
                throw new NotFoundException(String.Format("Could not load geocoder having name {0}. {1} GeocoderProvider loadable type marked deleted in database.", strName, numProvidersMarkedDeleted));
            }
            // The name is escaped with EscapeString before it goes into the query text.
            Fill("SELECT * FROM geocoder WHERE name='" + EscapeString(strName) + "'", "geocoder");
            int iID = -1;
            if (!IsBaseEmpty)
            {
                iID = GetInteger("geocoder_id");
            }
            Fill("SELECT * FROM geocoder_provider WHERE geocoder_id = " + iID, "geocoder_provider");
            Fill("SELECT * FROM geocoder_application WHERE geocoder_id = " + iID, "geocoder_application");
        }

        /// <summary>
        /// Unlike LoadByName, this fills the child tables only when the geocoder row exists.
        /// </summary>
        public override void LoadByID(int iID)
        {
            DataSet.Tables["geocoder_application"].Clear();
            DataSet.Tables["geocoder_provider"].Clear();
            DataSet.Tables["geocoder"].Clear();
            m_Clear();

            long numProvidersMarkedDeleted = CheckNumGeocoderProvidersMarkedDeleted(iID);
            if (numProvidersMarkedDeleted > 0)
            {
                throw new NotFoundException(String.Format("Could not load geocoder having ID {0}. {1} GeocoderProvider loadable type marked deleted in database.", iID, numProvidersMarkedDeleted));
            }
            Fill("SELECT * FROM geocoder WHERE geocoder_id = " + iID, "geocoder");
            if (!IsBaseEmpty)
            {
                Fill("SELECT * FROM geocoder_provider WHERE geocoder_id = " + iID, "geocoder_provider");
                Fill("SELECT * FROM geocoder_application WHERE geocoder_id = " + iID, "geocoder_application");
            }
        }

        /// <summary>
        /// Resets the cached lists, lazy-load flags and property items so the next access reads
        /// from the newly filled tables.
        /// </summary>
        private void m_Clear()
        {
            m_lstApplicationIds.Clear();
            m_lstGeocoderProviders.Clear();
            m_bIsGeocoderProvidersLoaded = false;
            m_bIsApplicationIdsLoaded = false;
            m_PropertyItems.Clear();
        }
        #endregion
        /// <summary>
        /// Links the given geocoder to each application with the shown bo_type that has no geocoder
        /// link yet. Applications already linked to any geocoder are left unchanged.
        /// </summary>
        public void InstallDefaultGeocoder(int iGeocoderID)
        {
            string strSQL =
                "INSERT INTO geocoder_application (geocoder_id, application_id) " +
                " (SELECT " + iGeocoderID + ", application_id " +
                " FROM applications " +
                " WHERE bo_type = 'WelmeRel.VehicleTracker.VehicleTrackerApplication'" +
                " AND NOT application_id IN (SELECT application_id FROM geocoder_application))";
            ExecuteNonQuery(strSQL);
        }

        /// <summary>
        /// Counts this geocoder's providers whose loadable type has deleted=1, and a count above
        /// zero makes LoadByID throw.
        /// </summary>
        private long CheckNumGeocoderProvidersMarkedDeleted(int iGeocoderID)
        {
            string strSQL = "SELECT COUNT(*) FROM geocoder_provider gp " +
                " JOIN loadable_type lt ON gp.type_id=lt.type_id " +
                " WHERE gp.geocoder_id=" + iGeocoderID + " AND lt.deleted=1";
            return Convert.ToInt64(ExecuteScalar(strSQL));
        }

        /// <summary>
        /// Gives the same count, found through the geocoder name, for LoadByName.
        /// </summary>
        private long CheckNumGeocoderProvidersMarkedDeleted(string strName)
        {
            string strSQL = "SELECT COUNT(*) FROM geocoder_provider gp " +
                " JOIN loadable_type lt ON gp.type_id=lt.type_id " +
                " JOIN geocoder g ON gp.geocoder_id=g.geocoder_id " +
                " WHERE g.name='" + EscapeString(strName) + "' AND lt.deleted=1";
            return Convert.ToInt64(ExecuteScalar(strSQL));
        }



        #endregion
        #region Private Class Variables
        private static Logger m_nlog = LogManager.GetCurrentClassLogger();
        #endregion

        
    }
}
