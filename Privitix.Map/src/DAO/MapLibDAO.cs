using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privitix.DAO;

namespace Privitix.Map.DAO
{
    /// <summary>
    /// Abstract base class for the MapLib DAO
    /// </summary>
    public abstract class MapLibDAOSQL : DAOItem
    {
        protected const string m_strMapTable = "map_lib";
        protected const string m_strMapDataTable = "map_data";
        /// <summary>
        /// This has the same value as m_strRelMapLibMapData. The link table and the link-to-data
        /// relation are both found by this one name.
        /// </summary>
        protected const string m_strMapLibTable = "map_lib_map_data";
        protected const string m_strRelMapMapLib = "map_map_lib";
        protected const string m_strRelMapLibMapData = "map_lib_map_data";

        /// <summary>
        /// These flags make the lazy loads below run at most once per instance.
        /// </summary>
        private bool m_bIsMapDataLoaded;
        private bool m_bIsMapLibMapDataLoaded;

        /// <summary>
        /// Default constructor
        /// </summary>
        internal MapLibDAOSQL():base(m_strMapTable)
        {
            m_bIsMapDataLoaded = false;
            m_bIsMapLibMapDataLoaded = false;

            AddTable(m_strMapLibTable);
            AddTable(m_strMapDataTable);
            m_SetUpRelations();

            //Load the map lib relations once data has been loaded
            Loaded += delegate(DAOBase daoBase, string strTableName)
            {
                // The link table is loaded only after the first Fill, because its query needs ID
                // from the map_lib row.
                if (!m_bIsMapLibMapDataLoaded)
                {
                    m_loadMapLibTable();
                }
            };
        }

        /// <summary>
        /// Adds a new MapData to this Map.
        /// </summary>
        /// <param name="iMapDataId">ID of the MapData to Add.</param>
        /// <param name="iZoomLevel">ZoomLevel for which this MapData should be valid.</param>
        public virtual void AddMapData(int iMapDataId, int iZoomLevel)
        {
            // The values are positional and must follow the column order of the loaded link table:
            // map_lib_id, map_data_id, zoom.
            DataSet.Tables[m_strMapLibTable].Rows.Add(new object[] { ID, iMapDataId, iZoomLevel });
        }

        /// <summary>
        /// Removes a MapData from this Map.
        /// </summary>
        /// <param name="iMapDataId">MapData ID to remove.</param>
        public virtual void RemoveMapData(int iMapDataId)
        {
            // Only the first link row matching the id is deleted.
            new DataView(DataSet.Tables[m_strMapLibTable]){
                RowFilter = "map_data_id = " + iMapDataId
            }[0].Delete();
        }

        /// <summary>
        /// Clears all MapData from this Map.
        /// </summary>
        public virtual void ClearMapLib()
        {
            DataView dv = new DataView(DataSet.Tables[m_strMapLibTable]);
            foreach (DataRowView drv in dv)
            {
                // Each pass deletes the current first row in the view, so the loop removes every
                // row in turn.
                dv.Delete(0);
            }
        }

        /// <summary>
        /// Gets MapData at the specific zoomlevel.
        /// </summary>
        /// <param name="iZoomLevel">ZoomLevel to get MapData at.</param>
        /// <returns>MapData for the specific ZoomLevel.</returns>
        public MapDataDAOSQL GetMapDataByZoomLevel(int iZoomLevel)
        {
            if (!m_bIsMapDataLoaded)
            {
                // The map_data rows must be loaded before CreateChildView can return data rows
                // through the relation.
                LoadMapData();
                m_bIsMapDataLoaded = true;
            }
            MapDataDAOSQL dao = null;
            DataView dv = new DataView(DataSet.Tables[m_strMapLibTable]);
            // When several links share a zoom level, only the first is used. The method returns
            // null when no link has this zoom.
            dv.RowFilter = "zoom = " + iZoomLevel;
            if (dv.Count > 0)
            {
                // The relation named m_strMapLibTable leads from a link row to its map_data rows.
                DataView dv2 = dv[0].CreateChildView(m_strMapLibTable);
                dao = MapDAOFactory.GetDAOFactory().GetMapDataDAO();
                dao.SetTable(dv2.ToTable());
            }
            return dao;
        }

        /// <summary>
        /// Gets the highest zoomlevel among the MapData:s of this Map.
        /// </summary>
        public int CurrentZoomLevel
        {
            get
            {
                int iRetVal = 0;
                DataView dv = new DataView(DataSet.Tables[m_strMapLibTable]);
                // The highest zoom is sorted first. The value is 0 when there are no links.
                dv.Sort = "zoom DESC";
                if (dv.Count > 0)
                {
                    // The value is parsed from its text form, so any numeric column type for zoom
                    // works.
                    iRetVal = int.Parse(dv[0]["zoom"].ToString());
                }
                return iRetVal;
            }
        }

        /// <summary>
        /// Gets the MapData that are part of this Map, mapped against zoomlevel.
        /// </summary>
        public IEnumerable<KeyValuePair<MapDataDAOSQL,int>> MapDataZoom
        {
            get
            {
                if (!m_bIsMapDataLoaded)
                {
                    LoadMapData();
                    m_bIsMapDataLoaded = true;
                }
                // This iterates over every row in the link table, not only the rows related to
                // this map_lib.
                DataView dvMapLibMapData = new DataView(DataSet.Relations[m_strRelMapMapLib].ChildTable);
                foreach (DataRowView dvMapLibMapDataRow in dvMapLibMapData)
                {
                    int iZoomLevel = int.Parse(dvMapLibMapDataRow["zoom"].ToString());
                    DataView dv2 = dvMapLibMapDataRow.CreateChildView(m_strMapLibTable);
                    MapDataDAOSQL dao = MapDAOFactory.GetDAOFactory().GetMapDataDAO();
                    dao.SetTable(dv2.ToTable());
                    yield return new KeyValuePair<MapDataDAOSQL, int>(dao, iZoomLevel);
                }
            }
        }

        /// <summary>
        /// Loads the MapLib with the given id.
        /// </summary>
        /// <param name="iID">The MapLib id.</param>
        public override void LoadByID(int iID)
        {
            string strSQL = "SELECT *  FROM " + m_strMapTable +
                " WHERE map_lib_id = "+ iID+";";

            Fill(strSQL, m_strMapTable);

            if (IsBaseEmpty)
            {
                throw new Exception(string.Format("The Map with ID = {0} was not found.", iID));
            }
        }

        /// <summary>
        /// Gets or sets the name of the maplib.
        /// </summary>
        public string Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        /// <summary>
        /// Loads the map_lib_map_data table that is mapped to the current map lib.
        /// </summary>
        private void m_loadMapLibTable()
        {
            // The flag is set before Fill because Fill raises Loaded again, and that handler would
            // otherwise call this method recursively.
            m_bIsMapLibMapDataLoaded = true;  
               
            string strSql = "SELECT *  FROM " + m_strMapLibTable +
                " WHERE map_lib_id = "+ ID;
            
            Fill(strSql, m_strMapLibTable);
        }

        /// <summary>
        /// Loads the map_data table that is mapped to the current map lib.
        /// </summary>
        protected virtual void LoadMapData()        
        {                    
            // DISTINCT stops a map data row linked more than once to this library from being
            // loaded twice.
            string strSql = "SELECT DISTINCT md.* FROM " + m_strMapDataTable +
                " md JOIN " + m_strMapLibTable + " ml ON ml.map_data_id = md.map_data_id" +
                " AND ml.map_lib_id = " + ID;

            Fill(strSql, m_strMapDataTable);
        }

        /// <summary>
        /// Removes current relations.
        /// </summary>
        private void m_RemoveRelations()
        {
            DataSet.Relations.Clear();
        }

        /// <summary>
        /// Sets upp relations between tables 
        /// </summary>
        private void m_SetUpRelations()
        {
            // The final false means no constraints are created, so link rows may refer to rows
            // that are not loaded.
            DataSet.Relations.Add(m_strRelMapMapLib,
                                    DataSet.Tables[m_strMapTable].Columns["map_lib_id"],
                                    DataSet.Tables[m_strMapLibTable].Columns["map_lib_id"],
                                    false);

            DataSet.Relations.Add(m_strMapLibTable,
                                   DataSet.Tables[m_strMapLibTable].Columns["map_data_id"],
                                   DataSet.Tables[m_strMapDataTable].Columns["map_data_id"],
                                   false);
        }

        internal void SetTable(DataTable baseTable)
        {
            // The relations refer to the base table's columns, so they are dropped before the
            // table is replaced and rebuilt afterwards.
            m_RemoveRelations();
            BaseTable = baseTable;
            m_SetUpRelations();
        }
    }
    /// <summary>
    /// Class containing specific MS SQL code for the MapLib DAO.
    /// </summary>
    public class MapLibDAOMSSQL:MapLibDAOSQL
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MapLibDAOMSSQL()
            : base()
        { 
        
        }

        protected override void LoadMapData()
        {

            // This override has no DISTINCT, so a map data row linked more than once is fetched
            // once per link.
            string strSql = "SELECT md.* FROM " + m_strMapDataTable +
                " md JOIN " + m_strMapLibTable + " ml ON ml.map_data_id = md.map_data_id" +
                " AND ml.map_lib_id = " + ID;

            Fill(strSql, m_strMapDataTable);
        }
    
    }

    /// <summary>
    /// Class containing specific mysql code for the MapLib DAO.
    /// </summary>
    public class MapLibDAOMySQL:MapLibDAOSQL
    {
        public MapLibDAOMySQL()
            : base()
        { 
        }
    }
}
