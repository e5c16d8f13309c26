/*
 * Reads rows of the location_category table and turns each into a LocationCategoryBag. Each public
 * method first stores its query in m_strSQL and then enumerates Execute(), and the GetSqlCommand
 * override hands that stored text to the base reader.
 */
using System.Collections.Generic;
using System.Data;
using Privitix.DAO;

namespace Privitix.Geo.DAO
{
    public class LocationCategoryReaderDAO: DAOReaderBase
    {
        protected string m_strSQL = null;

        /// <summary>
        /// This is an iterator, so the query is only stored and run once the caller starts
        /// enumerating; rows come back sorted by name.
        /// </summary>
        public IEnumerable<LocationCategoryBag> GetCategories()
        {
            m_strSQL = "SELECT lc.* FROM location_category lc ORDER BY lc.category_name ASC";
            foreach (IDataReader row in this.Execute())
            {
                LocationCategoryBag category = new LocationCategoryBag(
                    GetInteger(row, "location_category_id"),
                    GetString(row, "category_name"));

                yield return (category);
            }
        }

        public LocationCategoryBag GetCategoryByName(string strName)
        {
            // If no row matches, the default value is returned; if several match, each overwrites
            // the last, so the final row read wins.
            LocationCategoryBag returnValue = default(LocationCategoryBag);

            m_strSQL = "SELECT lc.* FROM location_category lc WHERE lc.category_name = '" + EscapeString(strName) + "'";
            foreach (IDataReader row in this.Execute())
            {
                returnValue = new LocationCategoryBag(GetInteger(row, "location_category_id"),
                    GetString(row, "category_name"));
            }
            return (returnValue);
        }
        /// <summary>
        /// Returns whatever was last stored in m_strSQL, so the text must be assigned before
        /// Execute runs.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return (m_strSQL);
        }
    }
}
