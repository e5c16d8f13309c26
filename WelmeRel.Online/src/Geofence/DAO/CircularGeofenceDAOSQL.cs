/*
 * Data access for circular geofences, keeping the radius and center in the geofence_circular child
 * table keyed by geofence_id. The constructor registers that table, and the data-set hook relates
 * it to the base table. The MSSQL and MySQL subclasses add nothing to it.
 */
using System.Data;
using Privitix.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.Geofence.DAO
{
    public class CircularGeofenceDAOSQL : GeofenceDAOSQL
    {
        private const string TABLE_NAME = "geofence_circular";

        public CircularGeofenceDAOSQL()
            : base(true)
        {
            this.AddTable(TABLE_NAME);
        }

        protected override void OnDataSetCreated(DataSet ds)
        {
            base.OnDataSetCreated(ds);
            // The relation needs both tables in the data set, so it relies on the child table
            // registered in the constructor.
            ds.Relations.Add("geofence_rel", ds.Tables[this.BaseTableName].Columns["geofence_id"], ds.Tables[TABLE_NAME].Columns["geofence_id"]);
        }

        public double Radius
        {
            get { return GetDouble(TABLE_NAME, "radius"); }
            set { SetDouble(TABLE_NAME, "radius", value); }
        }

        public Position Center
        {
            get
            {
                return new Position(GetDouble(TABLE_NAME, "center_longitude"),
                    GetDouble(TABLE_NAME, "center_latitude"));
            }
            set
            {
                // Only longitude and latitude are stored, so any altitude on the assigned Position
                // is dropped.
                SetDouble(TABLE_NAME, "center_longitude", value.Longitude);
                SetDouble(TABLE_NAME, "center_latitude", value.Latitude);
            }
        }

        protected override string ChildTableName
        {
            get
            {
                return TABLE_NAME;
            }
        }
    }

    public class CircularGeofenceDAOMSSQL : CircularGeofenceDAOSQL
    {
        public CircularGeofenceDAOMSSQL()
        {
        }
    }

    public class CircularGeofenceDAOMySQL : CircularGeofenceDAOSQL
    {
        public CircularGeofenceDAOMySQL()
        {
        }
    }
}
