using System;
using System.Data;
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.IconLibrary;

namespace WelmeRel.IconLibrary.DAO
{
    /// <summary>
    /// DAO class for readinng icon category table rows
    /// </summary>
    public class IconCategoryReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Set by each public query before it runs and returned by GetSqlCommand, so a query's text
        /// is the last one assigned on this instance.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Get IEnumerable for iterating all icon categories (no icons)
        /// </summary>
        public IEnumerable<IconCategoryBag> GetIconCategories(int iApplicationID)
        {
            // Only categories of the given application ID and the shared ones (application ID 0)
            // are returned.
            m_strSQL = "SELECT * FROM iconlib_category WHERE application_id IN (0, ?)";

            // Start 0 and count -1 mean no paging: every distinct category is returned.
            return this.ExecuteGateIconReader(0, -1, iApplicationID);
        }

        /// <summary>
        /// Get all icon categories with the name of the application they belong to, ordered by category name
        /// </summary>
        public IEnumerable<IconCategoryBag> GetCategoriesExt()
        {
            // The LEFT JOIN keeps categories whose application_id has no match in applications;
            // application_name then comes back empty.
            m_strSQL = "SELECT ic.*,a.name application_name FROM iconlib_category ic LEFT JOIN applications a ON a.application_id = ic.application_id ORDER BY ic.category_name ASC";
            // Each row yields one bag directly, with no grouping by category ID.
            foreach (IDataReader dr in Execute())
            {
                yield return new IconCategoryBag(
                        GetInteger(dr, "iconlib_category_id"),
                        GetInteger(dr, "application_id"),
                        GetString(dr, "category_name"), 
                        GetString(dr, "category_description"),
                        GetString(dr, "application_name"));
            }
        }

        /// <summary>
        /// Get Main DAO DataReader using a single SQL statement that executes all needed SQL statements
        /// </summary>
        /// <param name="iStartIndex">0-based start row number</param>
        /// <param name="iCount">Max number of rows to return</param>
        protected virtual IEnumerable<IconCategoryBag> ExecuteGateIconReader(int iStartIndex, int iCount, params object[] arrValues)
        {
            int iCategoryID = 0;
            int iApplicationID = 0;
            int iRow = 0;
            int iMissingCategoryID = 0;
            int iMissingApplicationID = 0;
            string strIconCategoryName = " ";
            string strApplicationName = " ";
            string strMissingIconCategoryName = " ";
            string strMissingApplicationName = " ";
            DateTime dtLastActive = DateTime.MinValue;

            //Get data into IconReader
            foreach (IDataReader dr in Execute(arrValues))
            {
                // A count of -1 turns off the upper bound; otherwise reading stops once
                // iStartIndex + iCount categories are counted, for example start 2 and count 3
                // stop at row 5.
                if ((iCount == -1) || (iRow < iStartIndex + iCount))
                {
                    //
                    // Is our list ready to return?
                    //
                    if (iRow >= iStartIndex)
                    {
                        // An ID of 0 marks that no category is held yet, so a row whose ID is 0
                        // never starts a group.
                        if (iCategoryID == 0)
                        {
                            iCategoryID = GetInteger(dr, "iconlib_category_id");
                            iApplicationID = GetInteger(dr, "application_id");
                            strIconCategoryName = GetString(dr, "category_name");
                            // The fourth bag field is filled from category_description, not from
                            // an application name.
                            strApplicationName = GetString(dr, "category_description");
                        }

                        // Rows with the same ID are merged into one category; the held category is
                        // yielded only when the ID changes, so equal IDs must come back next to
                        // each other.
                        if (iCategoryID != GetInteger(dr, "iconlib_category_id"))
                        {
                            yield return new IconCategoryBag(
                                iCategoryID,
                                iApplicationID,
                                strIconCategoryName,
                                strApplicationName
                            );

                            iCategoryID = GetInteger(dr, "iconlib_category_id");
                            iApplicationID = GetInteger(dr, "application_id");
                            strIconCategoryName = GetString(dr, "category_name");
                            strApplicationName = GetString(dr, "category_description");

                            // iRow counts finished categories, not reader rows.
                            iRow++;
                        }
                    }
                    //
                    // No, add rows until we disover what row we are returning
                    //
                    else
                    {
                        // Rows before the start index are only tracked to count category changes;
                        // nothing from them is yielded.
                        if (iMissingCategoryID == 0)
                        {
                            iMissingCategoryID = GetInteger(dr, "iconlib_category_id");
                            iMissingApplicationID = GetInteger(dr, "application_id");
                            strMissingIconCategoryName = GetString(dr, "category_name");
                            strMissingApplicationName = GetString(dr, "category_description");
                        }
                        else if (iMissingCategoryID != GetInteger(dr, "iconlib_category_id"))
                        {
                            iMissingCategoryID = GetInteger(dr, "iconlib_category_id");
                            iMissingApplicationID = GetInteger(dr, "application_id");
                            strMissingIconCategoryName = GetString(dr, "category_name");
                            strMissingApplicationName = GetString(dr, "category_description");

                            iRow++;
                        }
                    }
                }
                else
                {
                    //We are done so let's stop reading
                    break;
                }
            }

            //Return the last category read
            if (iCategoryID != 0)
            {
                // The last category held has no following row to trigger its yield, so it is
                // returned after the loop.
                yield return new IconCategoryBag(
                iCategoryID,
                iApplicationID,
                strIconCategoryName,
                strApplicationName
                    );
            }
        }

        /// <summary>
        /// Get string with SQL command to execute
        /// </summary>
        protected override string GetSqlCommand()
        {
            // Returns whatever query the last public call stored.
            return m_strSQL;
        }

    }
}
