/*
 * Reads custom field designer items from the database as bags. Each public Get method stores a SQL
 * statement in m_strSQL, which GetSqlCommand hands back. It then calls
 * ExecuteGateCustomFieldDesignerItemReader with start 0 and count -1 to read every row. That
 * method walks the rows from Execute and merges adjacent rows that share a designer_item_id into
 * one bag. Because it is an iterator, it yields bags lazily, and nothing is read until the caller
 * enumerates the result.
 */
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{
    public class CustomFieldDesignerItemReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Holds the statement built by the last Get call and is shared by both Get methods, so a
        /// later call on the same instance replaces it.
        /// </summary>
        private string m_strSQL;

        /// <summary>
        /// Gets all (not paginated) custom field designer items given a designer id. 
        /// </summary>
        /// <returns>Designer item bags</returns>
        public IEnumerable<CustomFieldDesignerItemBag> GetCustomFieldDesignerItemsByDesignerID(int iCustomFieldDesigner)
        {
            m_strSQL = "SELECT * FROM custom_field_designer_item WHERE designer_id = '" + iCustomFieldDesigner + "'";

            return ExecuteGateCustomFieldDesignerItemReader(0, -1);
        }

        /// <summary>
        /// Gets all (not paginated) custom field designer items given an application id and namespace. 
        /// </summary>
        /// <returns>Designer item bags</returns>
        public IEnumerable<CustomFieldDesignerItemBag> GetCustomFieldDesignerItems(int iApplicationID, string strNamespace)
        {
            // Joins designers to their items, so only items whose designer matches both the
            // application id and the namespace are returned. The namespace goes through
            // EscapeString before it is placed between quotes.
            m_strSQL = "select d.* from custom_field_designer cd JOIN custom_field_designer_item d ON d.designer_id = cd.designer_id " + 
                        "WHERE cd.application_id = " + iApplicationID + " AND cd.namespace = '" + EscapeString(strNamespace) + "'";

            return ExecuteGateCustomFieldDesignerItemReader(0, -1);
        }

        /// <summary>
        /// Groups consecutive rows by designer_item_id and yields one bag per group, built from the
        /// group's first row. An iCount of -1 means no limit; otherwise reading stops once nIndex,
        /// the count of finished groups, reaches iStartIndex + iCount. Groups before iStartIndex
        /// are tracked in the variables ending in 2 and are counted but not yielded.
        /// </summary>
        protected virtual IEnumerable<CustomFieldDesignerItemBag> ExecuteGateCustomFieldDesignerItemReader(int iStartIndex, int iCount)
        {
            int iLastDesignerItemId = 0, iLastDesignerId = 0, nIndex = 0, iLastDesignerItemId2 = 0, iLastDesignerId2 = 0;
            string strType = " ", strFieldLabel = " ", strDefaultValue = " ", strType2 = " ", strFieldLabel2 = " ", strDefaultValue2 = " ";

            foreach (IDataReader rdr in Execute())
            {
                if ((iCount == -1) || ((nIndex < (iStartIndex + iCount))))
                {
                    if (nIndex >= iStartIndex)
                    {
                        // A zero id means no group is open yet, so the current row opens the first
                        // one.
                        if (iLastDesignerItemId == 0)
                        {
                            iLastDesignerItemId = GetInteger(rdr, "designer_item_id");
                            iLastDesignerId = GetInteger(rdr, "designer_id");
                            strType = GetString(rdr, "type");
                            strFieldLabel = GetString(rdr, "field_label");
                            strDefaultValue = GetString(rdr, "default_value");
                        }

                        // A new id closes the open group and opens the next. For example, rows
                        // with ids 5, 5, 7 yield the bag for 5 when the 7 row arrives, and the bag
                        // for 7 after the loop. Later rows with the same id add nothing to the
                        // bag.
                        if (iLastDesignerItemId != GetInteger(rdr, "designer_item_id"))
                        {
                            CustomFieldDesignerItemBag bag = new CustomFieldDesignerItemBag(iLastDesignerItemId, iLastDesignerId, strType, strFieldLabel, strDefaultValue);
                            yield return bag;

                            iLastDesignerItemId = GetInteger(rdr, "designer_item_id");
                            iLastDesignerId = GetInteger(rdr, "designer_id");
                            strType = GetString(rdr, "type");
                            strFieldLabel = GetString(rdr, "field_label");
                            strDefaultValue = GetString(rdr, "default_value");

                            ++nIndex;
                        }
                    }
                    else
                    {
                        if (iLastDesignerItemId2 == 0)
                        {
                            iLastDesignerItemId2 = GetInteger(rdr, "designer_item_id");
                            iLastDesignerId2 = GetInteger(rdr, "designer_id");
                            strType2 = GetString(rdr, "type");
                            strFieldLabel2 = GetString(rdr, "field_label");
                            strDefaultValue2 = GetString(rdr, "default_value");
                        }
                        else if (iLastDesignerItemId2 != GetInteger(rdr, "designer_item_id"))
                        {
                            iLastDesignerItemId2 = GetInteger(rdr, "designer_item_id");
                            iLastDesignerId2 = GetInteger(rdr, "designer_id");
                            strType2 = GetString(rdr, "type");
                            strFieldLabel2 = GetString(rdr, "field_label");
                            strDefaultValue2 = GetString(rdr, "default_value");

                            ++nIndex;
                        }
                    }
                }
                else
                {
                    break;
                }
            }

            // Yields the group still open when the rows run out. With no rows the id stays 0 and
            // nothing is yielded.
            if (iLastDesignerItemId > 0)
            {
                CustomFieldDesignerItemBag bag = new CustomFieldDesignerItemBag(iLastDesignerItemId, iLastDesignerId, strType, strFieldLabel, strDefaultValue);
                yield return bag;
            }
        }


        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
