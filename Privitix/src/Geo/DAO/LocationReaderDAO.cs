/*
 * Reads and writes geographic locations in SQL tables. The reader puts a query string into a
 * field, and the base class fetches it through GetSqlCommand when Execute runs. Each result row is
 * then mapped column by column into a Location, optionally paired with the user id from the
 * user_location join. The writer fills a row from the location or user_location table, sets its
 * columns and calls Update to store it. Save also stores a Hilbert key of the position and
 * rebuilds a Location from the stored row. Both reader queries share one query field, so each must
 * be in place before its rows are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;
using Privitix.Geo.Index;

namespace Privitix.Geo.DAO
{
    public class LocationReaderDAOSQL: DAOReaderBase
    {
        /// <summary>
        /// Holds the SQL text for the next Execute; each query method overwrites it, so the query
        /// that runs is the one set last.
        /// </summary>
        private string m_strSQL = null;

        /// <summary>
        /// This method is not an iterator, so the query is set as soon as it is called, while rows
        /// are read only when the returned sequence is enumerated; for example userIDs {3, 7}
        /// selects the locations linked to user 3 or user 7.
        /// </summary>
        public IEnumerable<KeyValuePair<int, Location>> GetLocationsByUsers(int[] userIDs)
        {
            // The query must be set before Execute, which reads it through GetSqlCommand; results
            // are streamed lazily.
            m_strSQL = "SELECT l.*, ul.user_id FROM location l " +
                        "JOIN user_location ul ON ul.location_id = l.location_id " +
                        " WHERE ul.user_id IN " + DAOBase.BuildWhereInSQLString<int>(userIDs);
            return (this.ExecuteLocationReaderWithUser());
        }

        /// <summary>
        /// Expects the query in m_strSQL to return a user_id column next to the location columns,
        /// as the join in GetLocationsByUsers does.
        /// </summary>
        protected IEnumerable<KeyValuePair<int, Location>> ExecuteLocationReaderWithUser()
        {
            foreach (IDataReader row in this.Execute())
            {
                int iUserID = GetInteger(row, "user_id");
                Location location = new Location(
                        GetLong(row, "location_id"),
                        new Position(GetDouble(row, "lon"), GetDouble(row, "lat")),
                        GetString(row, "country_name"),
                        GetString(row, "city_name"),
                        GetString(row, "postal_code_number"),
                        GetString(row, "street_name"),
                        GetString(row, "street_number"),
                        GetString(row, "street_box"),
                        GetString(row, "address"),
                        GetString(row, "administrative_area_name"),
                        GetString(row, "sub_administrative_area_name"),
                        GetString(row, "point_of_interest"),
                        GetString(row, "description"),
                        GetInteger(row, "location_category_id"));
                // Each row pairs a user id with one location, so a location linked to several
                // users appears once per user.
                yield return new KeyValuePair<int, Location>(iUserID, location);
            }
        }

        /// <summary>
        /// Unlike GetLocationsByUsers, this is an iterator, so m_strSQL is set only when
        /// enumeration starts. It matches point_of_interest containing strQuery anywhere, so "park"
        /// finds "old park gate" as well as "parking", limited to the given categories and sorted
        /// by point_of_interest. An empty category array becomes IN (0), so only rows with category
        /// 0 match.
        /// </summary>
        public IEnumerable<Location> QueryLocations(string strQuery, int[] arrCategoryIDs)
        {
            m_strSQL = "SELECT l.* FROM location l " +
                "WHERE l.point_of_interest LIKE '%" + EscapeString(strQuery) + "%' " +
                "AND l.location_category_id IN " + (arrCategoryIDs.Length > 0 ? DAOBase.BuildWhereInSQLString<int>(arrCategoryIDs) : "(0)") +
                " " +
                "ORDER BY l.point_of_interest ASC";

            foreach (IDataReader row in this.Execute())
            {
                Location location = new Location(
                        GetLong(row, "location_id"),
                        new Position(GetDouble(row, "lon"), GetDouble(row, "lat")),
                        GetString(row, "country_name"),
                        GetString(row, "city_name"),
                        GetString(row, "postal_code_number"),
                        GetString(row, "street_name"),
                        GetString(row, "street_number"),
                        GetString(row, "street_box"),
                        GetString(row, "address"),
                        GetString(row, "administrative_area_name"),
                        GetString(row, "sub_administrative_area_name"),
                        GetString(row, "point_of_interest"),
                        GetString(row, "description"),
                        GetInteger(row, "location_category_id"));
                yield return (location);
            }
        }

        /// <summary>
        /// Called by the base class to get the query for Execute; it returns null until one of the
        /// query methods has set it.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return (m_strSQL);
        }
    }


    public class LocationWriterDAOSQL : DAOBase
    {
        protected static readonly string LOCATION_TABLE = "location";
        protected static readonly string USER_LOCATION_TABLE = "user_location";

        /// <summary>
        /// Turns a position into the long key stored in the hid column; it is built once per writer
        /// from HilbertIndex2D.Default.
        /// </summary>
        private HilbertIndex2D index;

        /// <summary>
        /// The location table is the base table handed to DAOBase; user_location is added so
        /// AssociateToUser can fill and update it through the same object.
        /// </summary>
        public LocationWriterDAOSQL() : base(LOCATION_TABLE) 
        {
            this.index = HilbertIndex2D.Default();
            this.AddTable(USER_LOCATION_TABLE);
        }

        /// <summary>
        /// Writes the location to the location table and returns what was stored. For the category:
        /// CategoryID 0 with iCategoryID 5 stores 5, both 0 keep the value already in the loaded
        /// row, and CategoryID 2 stores 2 whatever iCategoryID is.
        /// </summary>
        public Location Save(Location location, int iCategoryID)
        {
            // A positive id loads the existing row so Update changes it; otherwise the setters
            // fill a new row.
            if (location.ID > 0)
            {
                this.Fill("SELECT * FROM location WHERE location_id = " + location.ID, LOCATION_TABLE);
            }
            // The description is cut to 128 characters.
            string strDescription = string.IsNullOrEmpty(location.Description) == false && location.Description.Length > 128 ? location.Description.Substring(0, 128) : location.Description;
            // A missing position is stored as 0, 0 and gets no hid key.
            SetDouble("lon", location.Position != null ? location.Position.Longitude : 0);
            SetDouble("lat", location.Position != null ? location.Position.Latitude : 0);
            SetString("country_name", location.CountryName);
            SetString("city_name", location.CityName);
            SetString("postal_code_number", location.PostalCodeNumber);
            SetString("street_name", location.StreetName);
            SetString("street_number", location.StreetNumber);
            SetString("street_box", location.StreetBox);
            SetString("address", location.Address);
            SetString("administrative_area_name", location.AdministrativeAreaName);
            // The sub administrative area column holds pipe-separated values; the first part is
            // read back as the locality and the second as the country county.
            string strSubAdministrativeAreaNames = location._GetSpecialPropertiesPipeSeparatedString();
            SetString("sub_administrative_area_name", strSubAdministrativeAreaNames);
            SetString("point_of_interest", location.PointOfInterest);
            SetString("description", strDescription);
            if (location.Position != null)
            {
                SetLong("hid", this.index.PositionToKey(location.Position));
            }
            // Priority is the location's own category, then iCategoryID, then whatever the loaded
            // row already holds.
            SetInteger("location_category_id", location.CategoryID == 0 ? iCategoryID == 0 ? GetInteger("location_category_id") : iCategoryID : location.CategoryID);   

            DateTime utcNow = DateTime.UtcNow;
            SetUtcDateTime("revision", utcNow);
            
            Update();

            // The returned Location is rebuilt from the stored row, so it carries the id given by
            // the database and the same revision time.
            string s0 = GetString("sub_administrative_area_name");
            // A stored value "North|East" gives locality "North" and county "East"; a value
            // without a pipe gives the whole string as the locality and a null county.
            string[] arrStrings = s0.Split(new char[] { '|' });
            string strLocalityName = arrStrings.Length > 0 ? arrStrings[0].Trim() : null;
            string strCountryCounty = arrStrings.Length > 1 ? arrStrings[1].Trim() : null;

            return (new Location(GetLong("location_id"),
                        new Position(GetDouble("lon"), GetDouble("lat")),
                        GetString("country_name"),
                        GetString("city_name"),
                        GetString("postal_code_number"),
                        GetString("street_name"),
                        GetString("street_number"),
                        GetString("street_box"),
                        GetString("address"),
                        GetString("administrative_area_name"),
                        strLocalityName,
                        GetString("point_of_interest"),
                        GetString("description"),
                        GetInteger("location_category_id"),
                        null,
                        strCountryCounty,
                        utcNow));
        }

        /// <summary>
        /// Loads the matching row so that LocationID and LocationCategoryID read their values from
        /// it.
        /// </summary>
        public void LoadByID(int iLocationID)
        {
            this.Fill("SELECT * FROM " + LOCATION_TABLE + " WHERE location_id = " + iLocationID);
        }
        public int LocationID
        {
            get { return (GetInteger("location_id")); }
        }
        /// <summary>
        /// The setter writes into the row loaded by LoadByID; the getter reads the same column
        /// back.
        /// </summary>
        public int LocationCategoryID
        {
            set { SetInteger("location_category_id", value); }
            get { return (GetInteger("location_category_id")); }
        }
        public void Remove(long iLocationID)
        {
            this.Fill("SELECT * FROM " + LOCATION_TABLE + " WHERE location_id = " + iLocationID, LOCATION_TABLE);
            // IsBaseEmpty is true when the id matched no row, and then there is no row to mark as
            // deleted.
            if (IsBaseEmpty == false)
            {
                this.BaseDataRow.Delete();
            }
            // Update runs even when no row was found, and then it has nothing to delete.
            Update();
        }
        public void AssociateToUser(Location location, int iUserID)
        {
            // The user's existing row is loaded so the link is overwritten rather than added; this
            // keeps a single location per user through this method.
            this.Fill("SELECT * FROM " + USER_LOCATION_TABLE + " WHERE user_id = " + iUserID, USER_LOCATION_TABLE);
            // The link takes location.ID as it stands, so a location returned by Save carries the
            // database id that this row needs.
            this.SetLong(USER_LOCATION_TABLE, "location_id", location.ID);
            this.SetInteger(USER_LOCATION_TABLE, "user_id", iUserID);
            this.Update();            
        }
        /// <summary>
        /// Removes every link row for the user in one statement, without loading rows first; the
        /// location rows themselves are left in place.
        /// </summary>
        public void ClearAssociatedLocations(int iUserID)
        {
            ExecuteNonQuery("DELETE FROM " + USER_LOCATION_TABLE + " WHERE user_id = " + iUserID);
        }
    }
}
