/*
 * Loads non-deleted rows from the applications table and turns each into an Application business
 * object. Each Load method builds a SELECT and passes it to Fill from the base search class. When
 * the base reports the applications table loaded, OnLoaded rebuilds the cached list from the
 * DataSet rows, creating each object from its bo_type column. Applications returns that list,
 * which stays null until OnLoaded has run for this table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Data;


namespace Privitix.Directory.DAO
{
    public class ApplicationSearchDAOSQL : Privitix.DAO.DAOSearch
    {
        /// <summary>
        /// Created on the first load and cleared on later loads, so callers holding the enumerable
        /// see it change.
        /// </summary>
        private List<Application> m_list = null;
        
        #region Public Interface
        #region Constructors/Destructors
        public ApplicationSearchDAOSQL()
            :base("applications", true)
        {
        }
        #endregion

        public virtual void LoadApplications()
		{
            string strQuery = string.Format("SELECT * FROM applications WHERE deleted <> 1");
            Fill(strQuery);
		}

        public virtual void LoadApplicationsByUser(int iUserId)
        {
            // The id is an int, so the concatenation adds only digits. DISTINCT keeps an
            // application once when the user belongs to several of its groups.
            string strQuery = string.Format("SELECT DISTINCT a.* from applications a JOIN groups g ON a.application_id = g.application_id JOIN user_groups ug ON ug.group_id = g.group_id WHERE a.deleted <> 1 AND ug.user_id = " + iUserId);
            Fill(strQuery);
        }

        public virtual void LoadApplicationsByBoType(string strBoType)
        {
            string strFilter = "SELECT * FROM applications WHERE deleted <> 1 AND bo_type = '" + Privitix.DAO.DAOBase.EscapeString(strBoType) + "'";
            Fill(strFilter);
        }

        public virtual void LoadApplicationsByBoType(string[] arrBoType)
        {
            // Returns without querying, so Applications keeps whatever the previous load left,
            // possibly null.
            if (arrBoType == null || arrBoType.Length < 1)
                return;

            string strWhereIn = Privitix.DAO.DAOBase.BuildWhereInSQLString(arrBoType);
            string strFilter = "SELECT * FROM applications WHERE deleted <> 1 AND bo_type IN "+ strWhereIn +"  ORDER BY name ";

            Fill(strFilter);
        }
        #endregion

        #region Protected Implementation
        protected override void OnLoaded(string strTableName)
        {
            base.OnLoaded(strTableName);

            if (strTableName == "applications")
            {
                if (m_list == null)
                    m_list = new List<Application>();
                else
                    m_list.Clear();

                foreach (DataRow row in DataSet.Tables["applications"].Rows)
                {
                    // This cast throws if bo_type is DBNull.
                    string strBOType = (string)row["bo_type"];

                    //EXCLUDE BUDDY TRACKER!!!!!!!!! 
                    if (strBOType == "WelmeRel.BuddyTracker.BuddyTrackerApplication")
                        continue;

                    // If the created object is null or is not an Application, the as cast yields
                    // null. The throw below then stops the loop, leaving the list only partly
                    // filled.
                    Application application = Privitix.DAO.BOBase.CreateObject(strBOType) as Application;

                    if (application == null)
                    {
                        throw new Privitix.DAO.NotFoundException(String.Format("Application object could not be created ID {0}, bo_type {1}", row["application_id"], row["bo_type"]));
                    }

                    application.LoadByDataRow(row);

                    m_list.Add(application);
                }
            }
        }

        #endregion

        #region Public properties

        public IEnumerable<Application> Applications
        {
            // Returns the live list, not a copy.
            get { return m_list; }
        }
        #endregion
    }
}
