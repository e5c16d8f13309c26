/*
 * Reads rows of the custom_field_designer table and turns them into CustomFieldDesignerBag
 * objects. Each public query writes its SQL into the shared m_strSQL, which GetSqlCommand hands to
 * the base reader. It then runs ExecuteGateCustomFieldDesignerReader and copies the result into a
 * List. Copying enumerates the lazy iterator inside the call, before another query method on the
 * same instance can replace m_strSQL. The reader collapses adjacent rows that share a designer_id
 * into one bag.
 */
using System;
using System.Collections.Generic;
using WelmeRel.CustomFields;
using Privitix.DAO;

namespace WelmeRel.CustomFields.DAO
{
    public class CustomFieldDesignerReaderDAO : DAOReaderBase
    {
        /// <summary>
        /// Statement for the next query; each query method sets it and GetSqlCommand returns it.
        /// </summary>
        private string m_strSQL;

        public IEnumerable<CustomFieldDesignerBag> GetCustomFieldDesignerByID(int iDesignerID)
        {
            m_strSQL = "SELECT * FROM custom_field_designer WHERE designer_id = '" + iDesignerID + "'";

            // (0, -1) means start at the first designer and take all of them; the List copy runs
            // the lazy iterator now.
            return new List<CustomFieldDesignerBag>(ExecuteGateCustomFieldDesignerReader(0, -1));
        }

        public IEnumerable<CustomFieldDesignerBag> GetCustomFieldDesignerByApplicationID(int iApplicationID)
        {
            m_strSQL = "SELECT * FROM custom_field_designer WHERE application_id = '" + iApplicationID + "'";

            return new List<CustomFieldDesignerBag>(ExecuteGateCustomFieldDesignerReader(0, -1));
        }

        public IEnumerable<CustomFieldDesignerBag> GetCustomFieldDesignerByApplicationID(int iApplicationID, string strNamespace)
        {
            // The integer is written as a quoted literal; the namespace goes through
            // EscapeSqlString so that an embedded quote stays inside its literal.
            m_strSQL = "SELECT * FROM custom_field_designer WHERE application_id = '" + iApplicationID + "' AND namespace = '" + EscapeSqlString(strNamespace) + "'";

            return new List<CustomFieldDesignerBag>(ExecuteGateCustomFieldDesignerReader(0, -1));
        }

        public IEnumerable<CustomFieldDesignerBag> GetCustomFieldDesignerByApplicationID(string strNamespace)
        {
            m_strSQL = "SELECT * FROM custom_field_designer WHERE namespace = '" + EscapeSqlString(strNamespace) + "'";

            return new List<CustomFieldDesignerBag>(ExecuteGateCustomFieldDesignerReader(0, -1));
        }
        public IEnumerable<CustomFieldDesignerBag> GetAllCustomFieldDesigners()
        {
            m_strSQL = "SELECT * FROM custom_field_designer";

            return new List<CustomFieldDesignerBag>(ExecuteGateCustomFieldDesignerReader(0, -1));
        }

        /// <summary>
        /// Doubles each single quote, so a'b becomes a''b. Null stays null, and string
        /// concatenation then inserts nothing, which gives namespace = ''.
        /// </summary>
        private static string EscapeSqlString(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        /// <summary>
        /// Groups rows by designer_id and yields one bag per run of adjacent equal IDs, taking
        /// application_id and namespace from the run's first row. A bag is emitted only when the
        /// next run starts, or after the loop for the last run. iStartIndex and iCount count runs,
        /// and an iCount of -1 means no limit. Example with (0, -1): rows with IDs 7, 7, 9 give bag
        /// 7 when the 9 row is reached and bag 9 after the loop.
        /// </summary>
        protected virtual IEnumerable<CustomFieldDesignerBag> ExecuteGateCustomFieldDesignerReader(int iStartIndex, int iCount)
        {
            int iIterationCount = 0;
            int iLastDesignerID = 0;
            int iCacheTableID = 0;
            int iCurrentApplicationID = 0;
            string strCurrentNamespace = " ";

            foreach (System.Data.IDataReader dr in Execute()) {

                if (iCount == -1 || iIterationCount < iStartIndex + iCount) {
                    if (iIterationCount >= iStartIndex) {
                        // Zero means no run has started yet, so this row seeds the current run; as
                        // a result, a designer_id of 0 never yields a bag.
                        if (iLastDesignerID == 0)
                        {
                            iLastDesignerID = GetInteger(dr, "designer_id");
                            iCurrentApplicationID = GetInteger(dr, "application_id");
                            strCurrentNamespace = GetString(dr, "namespace");
                        }
                        // A different designer_id closes the previous run: yield it, start the new
                        // run and count one more run.
                        if (iLastDesignerID != GetInteger(dr, "designer_id")){
                            yield return new CustomFieldDesignerBag(iLastDesignerID, iCurrentApplicationID, strCurrentNamespace);
                            iLastDesignerID = GetInteger(dr, "designer_id");
                            iCurrentApplicationID = GetInteger(dr, "application_id");
                            strCurrentNamespace = GetString(dr, "namespace");
                            iIterationCount++;
                        }
                            
                    } else {

                            // Runs before iStartIndex are only counted, not built; iCacheTableID
                            // tracks the ID of the run being skipped.
                            if (iCacheTableID == 0)
                            {
                                iCacheTableID = GetInteger(dr, "designer_id");
                                GetInteger(dr, "application_id");
                                GetString(dr, "namespace"); 
                            }else{
                                if (iCacheTableID != GetInteger(dr, "designer_id"))
                                {
                                    iCacheTableID = GetInteger(dr, "designer_id");
                                    GetInteger(dr, "application_id");
                                    GetString(dr, "namespace");
                                    iIterationCount++;
                                }
                            }
                    }
                } else {
                    break;
                }
            }

            // Emits the final run, which no later row closed; an empty result leaves
            // iLastDesignerID at 0 and yields nothing.
            if (iLastDesignerID != 0)
                yield return new CustomFieldDesignerBag(iLastDesignerID, iCurrentApplicationID, strCurrentNamespace);
        }

        /// <summary>
        /// Supplies the statement stored by the last query method called.
        /// </summary>
        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

    }
}
