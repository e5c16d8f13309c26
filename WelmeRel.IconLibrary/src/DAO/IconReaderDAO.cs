using System;
using System.Data;
using System.Collections.Generic;

using Privitix.DAO;

using WelmeRel.IconLibrary;

namespace WelmeRel.IconLibrary.DAO
{
    /// <summary>
    /// DAO class for readinng Icon table rows
    /// </summary>
    public class IconReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Holds the query for the current call; each public method replaces it before reading.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Get list of all icons in specified category
        /// </summary>
        /// <param name="iCategoryID">Category to get icons list from</param>
        /// <returns>IEnumerable to iteratet icon bags</returns>
        public IEnumerable<IconBag> GetIcons(int iCategoryID)
        {
            // The int ID is written inside quotes, so the database compares it as a string
            // literal.
            m_strSQL =  "SELECT * " +
                        "FROM   iconlib_icon " +
                        "WHERE  iconlib_category_id = '" + iCategoryID + "'";

            return ExecuteGateIconReader(0, -1);
        }

        /// <summary>
        /// Get Icon specified by ID
        /// </summary>
        /// <param name="iIconID">ID of the icon to get</param>
        /// <returns>IEnumerable to iterate the icon bag for specified icon</returns>
        public IEnumerable<IconBag> GetIconByID(int iIconID)
        {
            m_strSQL = "SELECT * " +
                       "FROM   iconlib_icon " +
                       "WHERE  iconlib_icon_id = '" + iIconID + "'";

            return ExecuteGateIconReader(0, -1);
        }

        /// <summary>
        /// Get Icon specified by name
        /// </summary>
        /// <param name="strIconName">Name of the icon to get</param>
        /// <returns>IconBag object for specified icon</returns>
        public IconBag GetIconByName(string strIconName)
        {
            m_strSQL = "SELECT * " +
                        "FROM   iconlib_icon " +
                        "WHERE  icon_name = '" + EscapeString(strIconName) + "'";

            // Start 0 and count 1 stop reading after the first distinct icon, so a duplicate name
            // returns only the first match.
            List<IconBag> lsIcons = new List<IconBag>(ExecuteGateIconReader(0, 1));

            // Returns null when no icon has this name.
            return lsIcons.Count > 0 ? lsIcons[0] : null;
        }

        /// <summary>
        /// Get list of all icons in all categories
        /// </summary>
        /// <returns>IEnumerable to iteratet icon bags for all icons</returns>
        public IEnumerable<IconBag> GetAllIcons()
        {
            m_strSQL = "SELECT * FROM iconlib_icon";

            return this.ExecuteGateIconReader(0, -1);
        }

        /// <summary>
        /// Get Main DAO DataReader using a single SQL statement that executes all needed SQL statements
        /// </summary>
        /// <param name="iStartIndex">0-based start row number</param>
        /// <param name="iCount">Max number of rows to return</param>
        protected virtual IEnumerable<IconBag> ExecuteGateIconReader(int iStartIndex, int iCount)
        {
            // An ID of 0 means no icon is held yet; a row with icon ID 0 is never yielded.
            int iIconID = 0;
            int iCategoryID = 0;
            int iOffsetX = 0;
            int iOffsetY = 0;
            int iRow = 0;
            int iMissingIconID = 0;
            int iMissingCategoryID = 0;
            int iMissingOffsetX = 0;
            int iMissingOffsetY = 0;
            int iRotatable = 0;
            int iMissingRotatable = 0;
            byte[] bilFile = new byte[0];
            byte[] bilMissingFile = new byte[0];
            string strIconName = " ";
            string strFileType = " ";
            string strIconGUID = " ";
            string strMissingIconName = " ";
            string strMissingFileType = " ";
            string strMissingIconGUID = " ";
            DateTime dtLastActive = DateTime.MinValue;

            //Get data into IconReader
            foreach (IDataReader dr in Execute())
            {
                // A count of -1 returns every icon; otherwise reading stops once iStartIndex +
                // iCount icons are counted, for example start 0 and count 1 stop after the first.
                if ((iCount == -1) || (iRow < iStartIndex + iCount))
                {
                    //
                    // Is our list ready to return?
                    //
                    if (iRow >= iStartIndex)
                    {
                        // The first row in range starts the held icon, and the comparison below
                        // then matches it, so nothing is yielded on that row.
                        if (iIconID == 0)
                        {
                            iIconID = GetInteger(dr, "iconlib_icon_id");
                            iCategoryID = GetInteger(dr, "iconlib_category_id");
                            iOffsetX = GetInteger(dr, "icon_offset_x");
                            iOffsetY = GetInteger(dr, "icon_offset_y");
                            iRotatable = GetInteger(dr, "rotatable");
                            strIconName = GetString(dr, "icon_name");
                            strIconGUID = GetString(dr, "icon_guid");
                            // The whole blob is read for every icon, so listing a category loads
                            // every image into memory.
                            bilFile = GetBlob(dr, "file");
                            strFileType = GetString(dr, "file_type");
                        }

                        // Consecutive rows with the same icon ID are merged; the held icon is
                        // yielded only when the ID changes.
                        if (iIconID != GetInteger(dr, "iconlib_icon_id"))
                        {
                            yield return new IconBag(
                                iIconID,
                                iCategoryID,
                                iOffsetX,
                                iOffsetY,
                                strIconName,
                                strIconGUID,
                                bilFile,
                                strFileType,
                                (iRotatable > 0)
                                );

                            iIconID = GetInteger(dr, "iconlib_icon_id");
                            iCategoryID = GetInteger(dr, "iconlib_category_id");
                            iOffsetX = GetInteger(dr, "icon_offset_x");
                            iOffsetY = GetInteger(dr, "icon_offset_y");
                            iRotatable = GetInteger(dr, "rotatable");
                            strIconName = GetString(dr, "icon_name");
                            strIconGUID = GetString(dr, "icon_guid");
                            bilFile = GetBlob(dr, "file");
                            strFileType = GetString(dr, "file_type");

                            // iRow counts finished icons, not reader rows.
                            iRow++;
                        }
                    }
                    //
                    // No, add rows until we disover what row we are returning
                    //
                    else
                    {
                        // Rows before the start index only move the icon counter forward; nothing
                        // from them is returned.
                        if (iMissingIconID == 0)
                        {
                            iMissingIconID = GetInteger(dr, "iconlib_icon_id");
                            iMissingCategoryID = GetInteger(dr, "iconlib_category_id");
                            iMissingOffsetX = GetInteger(dr, "icon_offset_x");
                            iMissingOffsetY = GetInteger(dr, "icon_offset_y");
                            strMissingIconName = GetString(dr, "icon_name");
                            strMissingIconGUID = GetString(dr, "icon_guid");
                            bilMissingFile = GetBlob(dr, "file");
                            strMissingFileType = GetString(dr, "file_type");
                            iMissingRotatable = GetInteger(dr, "rotatable");
                        }
                        else if (iMissingIconID != GetInteger(dr, "iconlib_icon_id"))
                        {
                            iMissingIconID = GetInteger(dr, "iconlib_icon_id");
                            iMissingCategoryID = GetInteger(dr, "iconlib_category_id");
                            iMissingOffsetX = GetInteger(dr, "icon_offset_x");
                            iMissingOffsetY = GetInteger(dr, "icon_offset_y");
                            strMissingIconName = GetString(dr, "icon_name");
                            strMissingIconGUID = GetString(dr, "icon_guid");
                            bilMissingFile = GetBlob(dr, "file");
                            strMissingFileType = GetString(dr, "file_type");
                            iMissingRotatable = GetInteger(dr, "rotatable");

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

            //Return the last icon read
            if (iIconID != 0)
            {
                // The final icon has no following row to trigger its yield, so it is returned
                // after the loop.
                yield return new IconBag(
                iIconID,
                iCategoryID,
                iOffsetX,
                iOffsetY,
                strIconName,
                strIconGUID,
                bilFile,
                strFileType,
                (iRotatable > 0)
                );
            }
        }

        /// <summary>
        /// Get string with SQL command to execute
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
