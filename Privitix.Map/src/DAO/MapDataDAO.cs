using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Privitix.DAO;

namespace Privitix.Map.DAO
{
    /// <summary>
    /// Class that defines some common map functions with data.
    /// </summary>
    public abstract class MapDataDAOSQL : DAOItem
    {
        /// <summary>
        /// Every SQL string and table lookup below goes through these names, so each must match a
        /// database table exactly.
        /// </summary>
        protected const string m_strTableName = "map_data";
        protected const string m_strDatumTableName = "datum";
        protected const string m_strGridTableName = "grid";
        protected const string m_strMetaDataTableName = "map_meta_data";

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MapDataDAOSQL()
            : base(m_strDatumTableName)
        {
            AddTable(m_strGridTableName);
            AddTable(m_strTableName);
        }

        /// <summary>
        /// Loads the MapData with the given id.
        /// </summary>
        /// <param name="iID">The MapData id.</param>
        public override void LoadByID(int iID)
        {
            // This query joins datum to map_data by id in the database, so it does not need the
            // map_data row to be loaded first.
            m_loadDatumTable(iID);
           
            string strSQL = "SELECT *  FROM " + m_strTableName +" WHERE map_data_id = "+ iID;
            
            // HasGrid reads grid_id from the row loaded here, so this Fill must come before the
            // grid check.
            Fill(strSQL, m_strTableName);

            // A grid row is fetched only when grid_id is above zero. Otherwise the grid table
            // stays empty and GridRow returns null.
            if (HasGrid)
            {
               m_loadGridTable(iID);
            }

            // The check runs after the datum Fill. An unknown id still leaves an empty datum table
            // behind when the exception is thrown.
            if (IsBaseEmpty)
            {
                throw new Exception(string.Format("The MapData with ID = {0} was not found.", iID));
            }
        }

        /// <summary>
        /// Loads the datum table that is releted to the given MapData.
        /// </summary>
        /// <param name="iID">The MapData id.</param>
        private void m_loadDatumTable(int iID)
        { 
            // The join yields no row when the map_data row is missing or has no matching datum_id.
            // In that case the datum table stays empty.
            string strSQL = "SELECT d.* FROM " + m_strDatumTableName +
                " d JOIN " + m_strTableName+" md ON d.datum_id = md.datum_id" +
                " AND md.map_data_id = " + iID;

            Fill(strSQL, m_strDatumTableName);
        }

        /// <summary>
        /// Loads the grid table that is releted to the given MapData.
        /// </summary>
        /// <param name="iID">The MapData id.</param>
        private void m_loadGridTable(int iID)
        {
            // The join yields no row when grid_id has no matching grid row.
            string strSQL = "SELECT g.* FROM " + m_strGridTableName + 
                " g JOIN " + m_strTableName+ " md ON md.grid_id = g.grid_id" +
                " AND md.map_data_id = " + iID;

            Fill(strSQL, m_strGridTableName);
        }

        /// <summary>
        /// Gets or sets the name of the datum reference.
        /// </summary>
        public string DatumName
        {
            get { return GetString(m_strDatumTableName, "name"); }
            set { SetString(m_strDatumTableName, "name", value); }
        }

        /// <summary>
        /// Gets or sets the semi major axis value of the datums 
        /// </summary>
        public double DatumSemiMajorAxis
        {
            get { return GetDouble(m_strDatumTableName, "semi_major_axis"); }
            set { SetDouble(m_strDatumTableName, "semi_major_axis", value); }
        }

        /// <summary>
        /// Gets or sets the E2 value of the datum.
        /// </summary>
        public double DatumE2
        {
            get { return GetDouble(m_strDatumTableName, "e2"); }
            set { SetDouble(m_strDatumTableName, "e2", value); }
        }

        /// <summary>
        /// Gets or sets dX value of the datum.
        /// </summary>
        public double DatumDeltaX
        {
            get { return GetDouble(m_strDatumTableName, "delta_x"); }
            set { SetDouble(m_strDatumTableName, "delta_x", value); }
        }

        /// <summary>
        /// Gets or sets dY value of the datum.
        /// </summary>
        public double DatumDeltaY
        {
            get { return GetDouble(m_strDatumTableName, "delta_y"); }
            set { SetDouble(m_strDatumTableName, "delta_y", value); }
        }
        
        /// <summary>
        /// gets or sets dZ value of the datum.
        /// </summary>
        public double DatumDeltaZ
        {
            get { return GetDouble(m_strDatumTableName, "delta_z"); }
            set { SetDouble(m_strDatumTableName, "delta_z", value); }
        }

        /// <summary>
        /// Gets or sets rotating against X axis.
        /// </summary>
        public double DatumRootX
        {
            get { return GetDouble(m_strDatumTableName, "rot_x"); }
            set { SetDouble(m_strDatumTableName, "rot_x", value); }
        }

        /// <summary>
        /// Gets or sets rotating against Y axis.
        /// </summary>
        public double DatumRootY
        {
            get { return GetDouble(m_strDatumTableName, "rot_y"); }
            set { SetDouble(m_strDatumTableName, "rot_y", value); }
        }

        /// <summary>
        /// Gets or sets rotating aginst Z axis
        /// </summary>
        public double DatumRootZ
        {
            get { return GetDouble(m_strDatumTableName, "rot_z"); }
            set { SetDouble(m_strDatumTableName, "rot_z", value); }
        }

        /// <summary>
        /// Gets or sets the datum scale.
        /// </summary>
        public double DatumScale
        {
            get { return GetDouble(m_strDatumTableName, "scale"); }
            set { SetDouble(m_strDatumTableName, "scale", value); }
        }


        /// <summary>
        /// Gets or sets the name of the grid reference.
        /// </summary>
        public string GridName
        {
            get { return GetString(m_strGridTableName, "name"); }
            set { SetString(m_strGridTableName, "name", value); }
        }

        /// <summary>
        /// Gets or sets the ID of the grid algorithm.
        /// </summary>
        public int GridAlgorithId
        {
            // This is stored as an integer id in the "algorithm" column.
            get { return GetInteger(m_strGridTableName, "algorithm"); }
            set { SetInteger(m_strGridTableName, "algorithm", value); }
        }

        /// <summary>
        /// Gets or sets the the false easting value of the grid.
        /// </summary>
        public double GridFalseEasting
        {
            get { return GetDouble(m_strGridTableName, "false_easting"); }
            set { SetDouble(m_strGridTableName, "false_easting", value); }
        }

        /// <summary>
        /// Gets or sets the false northing value of the grid.
        /// </summary>
        public double GridFalseNorthing
        {
            get { return GetDouble(m_strGridTableName, "false_northing"); }
            set { SetDouble(m_strGridTableName, "false_northing", value); }
        }

        /// <summary>
        /// Gets or sets the origo longitude value of the grid.
        /// </summary>
        public double GridOrigoLongitude
        {
            get { return GetDouble(m_strGridTableName, "origo_longitude"); }
            set { SetDouble(m_strGridTableName, "origo_longitude", value); }
        }
        
        /// <summary>
        /// Gets or sets the origo latitude value of the grid.
        /// </summary>
        public double GridOrigoLatitude
        {
            get { return GetDouble(m_strGridTableName, "origo_latitude"); }
            set { SetDouble(m_strGridTableName, "origo_latitude", value); }
        }

        /// <summary>
        /// Gets or sets the latitude sp1 value of the grid.
        /// </summary>
        public double GridLatitudeSp1
        {
            get { return GetDouble(m_strGridTableName, "latitude_sp1"); }
            set { SetDouble(m_strGridTableName, "latitude_sp1", value); }
        }
        
        /// <summary>
        /// Gets or sets the latitude sp2 value of the grid.
        /// </summary>
        public double GridLatitudeSp2
        {
            get { return GetDouble(m_strGridTableName, "latitude_sp2"); }
            set { SetDouble(m_strGridTableName, "latitude_sp2", value); }
        }

        /// <summary>
        /// Gets or sets the scale of the grid.
        /// </summary>
        public double GridScale
        {
            get { return GetDouble(m_strGridTableName, "scale"); }
            set { SetDouble(m_strGridTableName, "scale", value); }
        }
        
        /// <summary>
        /// Gets or sets the projection type
        /// </summary>
        public string ProjectionType
        {
            get { return GetString(m_strTableName, "proj_type"); }
            set { SetString(m_strTableName, "proj_type", value); }
        }   

        /// <summary>
        /// Gets or sets the projection origo easting.
        /// </summary>
        public double OrigoEasting
        {
            get { return GetDouble(m_strTableName, "proj_origo_e"); }
            set { SetDouble(m_strTableName, "proj_origo_e", value); }
        }

        /// <summary>
        /// Gets or sets the projection origo northing.
        /// </summary>
        public double OrigoNorthing
        {
            get { return GetDouble(m_strTableName, "proj_origo_n"); }
            set { SetDouble(m_strTableName, "proj_origo_n", value); }
        }

        /// <summary>
        /// Gets or sets the projection origo X.
        /// </summary>
        public double OrigoX
        {
            get { return GetDouble(m_strTableName, "proj_origo_x"); }
            set { SetDouble(m_strTableName, "proj_origo_x", value); }
        }

        /// <summary>
        /// Gets or sets the projection origo Y.
        /// </summary>
        public double OrigoY
        {
            get { return GetDouble(m_strTableName, "proj_origo_y"); }
            set { SetDouble(m_strTableName, "proj_origo_y", value); }
        }

        /// <summary>
        /// Gets or sets the individual derivative of east with respect to x
        /// </summary>
        public double DeDx
        {
            get { return GetDouble(m_strTableName, "proj_dedx"); }
            set { SetDouble(m_strTableName, "proj_dedx", value); }
        }
        
        /// <summary>
        /// Gets or sets the individual derivative of East with respect to Y
        /// </summary>
        public double DeDy
        {
            get { return GetDouble(m_strTableName, "proj_dedy"); }
            set { SetDouble(m_strTableName, "proj_dedy", value); }
        }
        
        /// <summary>
        /// Gets or sets the individual derivative of North with respect to x
        /// </summary>
        public double DnDx
        {
            get { return GetDouble(m_strTableName, "proj_dndx"); }
            set { SetDouble(m_strTableName, "proj_dndx", value); }
        }

        /// <summary>
        /// Gets or sets the individual derivative of North with respect to Y
        /// </summary>
        public double DnDy
        {
            get { return GetDouble(m_strTableName, "proj_dndy"); }
            set { SetDouble(m_strTableName, "proj_dndy", value); }
        }

        /// <summary>
        /// Gets or sets the  individual derivative of longitude with respect to east
        /// </summary>
        public double DvDe
        {
            get { return GetDouble(m_strTableName, "proj_dvde"); }
            set { SetDouble(m_strTableName, "proj_dvde", value); }
        }

        /// <summary>
        /// Gets or sets the individual derivative of latitude with respect to north
        /// </summary>
        public double DrDn
        {
            get { return GetDouble(m_strTableName, "proj_drdn"); }
            set { SetDouble(m_strTableName, "proj_drdn", value); }
        }

        /// <summary>
        /// Gets or sets the geographic min easting
        /// </summary>
        public double MinE
        {
            get { return GetDouble(m_strTableName, "geo_min_e"); }
            set { SetDouble(m_strTableName, "geo_min_e", value); }
        }

        /// <summary>
        /// Gets or sets the geographic min northing
        /// </summary>
        public double MinN
        {
            get { return GetDouble(m_strTableName, "geo_min_n"); }
            set { SetDouble(m_strTableName, "geo_min_n", value); }
        }

        /// <summary>
        /// Gets or sets the geographic max easting
        /// </summary>
        public double MaxE
        {
            get { return GetDouble(m_strTableName, "geo_max_e"); }
            set { SetDouble(m_strTableName, "geo_max_e", value); }
        }

        /// <summary>
        /// Gets or sets the geographic max northing
        /// </summary>
        public double MaxN
        {
            get { return GetDouble(m_strTableName, "geo_max_n"); }
            set { SetDouble(m_strTableName, "geo_max_n", value); }
        }

        /// <summary>
        /// Gets or sets the tiles width
        /// </summary>
        public int TileWidth
        {
            get { return GetInteger(m_strTableName, "bm_tile_width"); }
            set { SetInteger(m_strTableName, "bm_tile_width", value); }
        }

        /// <summary>
        /// Gets or sets the tiles height
        /// </summary>
        public int TileHeight
        {
            get { return GetInteger(m_strTableName, "bm_tile_height"); }
            set { SetInteger(m_strTableName, "bm_tile_height", value); }
        }

        /// <summary>
        /// Gets or sets the total height
        /// </summary>
        public int TotalHeight
        {
            get { return GetInteger(m_strTableName, "bm_total_height"); }
            set { SetInteger(m_strTableName, "bm_total_height", value); }
        }

        /// <summary>
        /// Gets or sets the total width
        /// </summary>
        public int TotalWidth
        {
            get { return GetInteger(m_strTableName, "bm_total_width"); }
            set { SetInteger(m_strTableName, "bm_total_width", value); }
        }

        /// <summary>
        /// Gets the MapData ID
        /// </summary>
        public override int ID
        {
            get
            {
                return GetInteger(m_strTableName, "map_data_id");
            }
        }

        /// <summary>
        /// Gets or sets the XmlFilePath
        /// </summary>
        public string XmlFilePath
        {
            get { return GetString(m_strTableName, "xml_file_path"); }
            set { SetString(m_strTableName, "xml_file_path", value); }
        }

       /// <summary>
        /// Gets or sets the Virtual path 
       /// </summary>
        public string  VirtualPath
        {
            get { return GetString(m_strTableName, "virtual_path"); }
            set { SetString(m_strTableName, "virtual_path", value); }
        }
     
        /// <summary>
        /// Gets or sets the MapData name.
        /// </summary>
        public string Name 
        {
            get { return GetString(m_strTableName, "name"); }
            set { SetString(m_strTableName, "name", value); }
        }

        /// <summary>
        /// Gets a value indicating if there is a grid reference.
        /// </summary>
        public bool HasGrid 
        {
            get
            {
                // A grid_id of zero or below counts as "no grid".
                return GetInteger(m_strTableName, "grid_id") > 0;
            }
        }

        /// <summary>
        /// Gets or sets BOType
        /// </summary>
        public override string BOType
        {
            get
            {
                return GetString(m_strTableName, "bo_type");
            }
            set
            {
                SetString(m_strTableName, "bo_type", value);
            }
        }

        /// <summary>
        /// gets the datum row
        /// </summary>
        protected virtual DataRow DatumRow
        {
            get
            {  
                // Returns the first loaded datum row, or null when the datum table is empty.
                return DataSet.Tables[m_strDatumTableName].Rows.Count > 0? DataSet.Tables[m_strDatumTableName].Rows[0]: null;

            }
        }

        /// <summary>
        /// Gets the grid row
        /// </summary>
        protected virtual DataRow GridRow
        {
            get
            {

                // Returns the first loaded grid row, or null when there is no grid or it has not
                // been loaded.
                return DataSet.Tables[m_strGridTableName].Rows.Count > 0 ? DataSet.Tables[m_strGridTableName].Rows[0] : null;
            }
        }

        /// <summary>
        /// Removes the dao from current datasource.
        /// </summary>
        public override void Remove()
        {
            // The datum and grid rows are deleted in the DataSet before the base removal of
            // map_data. Deleted rows stay in the tables with a Deleted state until they are
            // written to the database.
            if (DatumRow != null)
            { 
                DatumRow.Delete();
            }

            if (GridRow != null)
            {       
                GridRow.Delete();
            }

            base.Remove();
        }

        /// <summary>
        /// gets the base data row.
        /// </summary>
        protected override DataRow BaseDataRow
        {
            get 
            {
                return DerivedDataRow(m_strTableName);
            }
        }

        /// <summary>
        /// Gets a value indicating if the base table is empty.
        /// </summary>
        public override bool IsBaseEmpty
        {
            get { return DataSet.Tables[m_strTableName].Rows.Count == 0; }
        }

        /// <summary>
        /// Eventhandler that is called after a new item  has been updated to 
        /// the database.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnRowInserted(RowUpdatedEventArgs e)
        {
            base.OnRowInserted(e);

            DataRow currentRow = e.Row;

            // When a new datum or grid row gets its id from the database, that id is copied into
            // map_data, so the map_data row points at the newly inserted row.
            if (currentRow.Table.TableName == m_strDatumTableName)
            {
                SetInteger(m_strTableName, "datum_id", GetInteger("datum_id", currentRow));
            }
            else if (currentRow.Table.TableName == m_strGridTableName)
            {
                SetInteger(m_strTableName, "grid_id", GetInteger("grid_id", currentRow));
            }
        }

        internal void SetTable(DataTable table)
        {
            // The table is renamed so that every accessor keyed on "map_data" finds it.
            table.TableName = m_strTableName;
            // DataSet table names must be unique, so the old table is removed before the new one
            // is added.
            DataSet.Tables.Remove(m_strTableName);    
            DataSet.Tables.Add(table);

            // ID is read from the first row of the new table, so the table must hold that row
            // before the datum and grid loads.
            m_loadDatumTable(ID);

            if (HasGrid)
            {
                m_loadGridTable(ID);
            }
        }
    }

    /// <summary>
    /// These engine variants add nothing. They exist so the factories can return a type per engine.
    /// </summary>
    public class MapDataDAOMSSQL : MapDataDAOSQL
    {
        public MapDataDAOMSSQL()
        {
        }
    }

    public class MapDataDAOMySQL : MapDataDAOSQL
    {
        public MapDataDAOMySQL()
        {
        }
    }
}
