using Privitix.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.IO;

using Privitix;
using Privitix.DAO;
using Privitix.Directory.Security;
using Privitix.Configuration;

namespace WelmeRel.Online.Scripting.DAO
{
    /// <summary>
    /// Reader for click scripts, script apps and their referenced objects. Each query method sets
    /// m_strSQL and then enumerates Execute(), which reads it back through GetSqlCommand.
    /// </summary>
    public class AppScriptReaderDAOSQL : DAOReaderBase
    {
        /// <summary>
        /// Holds the last SQL built by a query method. It is shared, so two enumerations running at
        /// once on one instance would overwrite each other's query.
        /// </summary>
        private string m_strSQL = null;

        public AppScriptReaderDAOSQL()
            : base()
        {
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }

        /// <summary>
        /// Returns every click script of the application, disabled ones included. Each is returned
        /// with an empty role list.
        /// </summary>
        internal IEnumerable<IBORepresentation> GetByApplication(int iApplicationID)
        {
            // The ID is an int, so formatting it straight into the SQL cannot inject text.
            m_strSQL = String.Format("SELECT * FROM click_script where application_id = {0}", iApplicationID);

            // Iterator method, so the query only runs when the caller starts enumerating, not when
            // this method is called.
            foreach (IDataReader dr in Execute())
            {
                IBORepresentation ro = new ClickScriptBag(
                    GetInteger(dr, "click_id"),
                    GetString(dr, "bo_type"),
                    GetInteger(dr, "application_id"),
                    GetString(dr, "name"),
                    GetString(dr, "script"),
                    GetBool(dr, "disabled"),
                    GetInteger(dr, "script_app_id"), new int[0]
                    );

                yield return ro;
            }
        }

        /// <summary>
        /// Return all clickScripts for a specified scriptApp (even disabled ones)
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <param name="iScriptAppID"></param>
        /// <returns></returns>
        internal IEnumerable<ClickScriptBag> GetClickScriptsByApplicationAndScriptApp(int iApplicationID, int iScriptAppID)
        {
            // m_strSQL is set only once enumeration begins. A later query on this same reader
            // replaces it.
            m_strSQL = String.Format("SELECT * FROM click_script where application_id = {0} AND script_app_id = {1} ",
                iApplicationID,
                iScriptAppID
                );

            foreach (IDataReader dr in Execute())
            {
                yield return m_getClickScriptBagFromRow(dr);
            }
        }

        /// <summary>
        /// Helper function to get a ClickScriptBag from a datareader.
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private ClickScriptBag m_getClickScriptBagFromRow(IDataReader dr)
        {
            // Role IDs always come back empty here. Only script apps carry run-as roles.
            return new ClickScriptBag(
                GetInteger(dr, "click_id"),
                GetString(dr, "bo_type"),
                GetInteger(dr, "application_id"),
                GetString(dr, "name"),
                GetString(dr, "script"),
                GetBool(dr, "disabled"),
                GetInteger(dr, "script_app_id"), new int[0]
                );
        }

        /// <summary>
        /// Return all the ScriptApps by application
        /// </summary>
        /// <param name="iApplicationID"></param>
        /// <returns></returns>
        internal IEnumerable<ScriptAppBag> GetScriptAppsByApplication(int iApplicationID)
        {
            m_strSQL = String.Format("SELECT * FROM script_app where application_id = {0}", iApplicationID);

            foreach (IDataReader dr in Execute())
            {
                // Stays empty when the app has no run-as user (ID of zero or less).
                int[] runAs = new int[0];

                int iRunAsUserID = GetInteger(dr, "run_as_user_id");

                if (iRunAsUserID > 0)
                {
                    // One RoleManager is created per row that has a run-as user, so N such rows
                    // give N role lookups.
                    var roles = new Privitix.Directory.Security.RoleManager(iApplicationID, "WelmeRel.VehicleTracker.VehicleTrackerApplication");
                    // Keeps every role of the run-as user, hidden and negative tags included.
                    // ScriptAppDAOSQL.GetOriginalRoleIDs filters these, so the two lists can
                    // differ.
                    runAs = new List<RoleTag>(roles.GetRolesByUser(iRunAsUserID)).ConvertAll(x => x.ID).ToArray();
                    roles = null;
                }

                ScriptAppBag sab = new ScriptAppBag(
                    GetInteger(dr, "script_app_id"),
                    iApplicationID,
                    GetString(dr, "name"),
                    GetString(dr, "description"),
                    runAs
                    );

                yield return sab;
            }
        }

        /// <summary>
        /// Yields nothing, without touching the database, when arrApplicationIDs is null or empty.
        /// An empty IN () list would be invalid SQL.
        /// </summary>
        internal IEnumerable<ClickScriptBag> GetClickScriptsByType(string strBOType, int[] arrApplicationIDs, bool bEnabledOnly)
        {
            if (arrApplicationIDs != null && arrApplicationIDs.Length > 0)
            {
                // strBOType is escaped because it is a string placed inside quotes. The IDs go
                // through BuildWhereInSQLString.
                m_strSQL = "SELECT * FROM click_script WHERE application_id IN " + DAOBase.BuildWhereInSQLString(arrApplicationIDs) + " AND bo_type = '" + DAOReaderBase.EscapeString(strBOType) + "' ";
                if (bEnabledOnly == true)
                {
                    // A NULL in disabled counts as enabled.
                    m_strSQL += "AND (disabled IS NULL OR disabled = 0)";
                }

                foreach (IDataReader dr in Execute())
                {
                    yield return m_getClickScriptBagFromRow(dr);
                }
            }
        }

        /// <summary>
        /// Get a list of referred objects needed by a specified scriptApp.
        /// </summary>
        /// <param name="bExplicit">True if you wish to have references for all the explicitly referenced objects for the specified script app.</param>
        /// <param name="bImplicit">True if you wish to have references for all the implicitly referenced objects for the specified script app.</param>
        /// <param name="iScriptAppID">The ID for the script app you wish to find references for.</param>
        /// <returns>A list of ScriptAppReferences</returns>
        internal List<ScriptAppReference> GetReferencesByScriptApp(int iScriptAppID, bool bExplicit, bool bImplicit)
        {
            // LoadByID throws NotFoundException for an unknown ID before any reference query runs.
            ScriptApp scriptApp = new ScriptApp();
            scriptApp.LoadByID(iScriptAppID);

            // Implicit references come first, so the duplicate check below keeps the implicit
            // entry over the explicit row.
            List<ScriptAppReference> aReferences = new List<ScriptAppReference>(scriptApp.GetImplicitlyReferencedObjects());

            // Now build a list of the explicit references
            m_strSQL = "SELECT * FROM script_app_obj WHERE script_app_id = " + iScriptAppID;

            // Rows whose object can no longer be found are skipped, not reported.
            foreach (IDataReader dr in Execute())
            {
                try
                {
                    ScriptAppReference curSAR = ScriptAppReference.Create(
                        GetInteger(dr, "obj_id"),
                        GetString(dr, "obj_bo_type"),
                        true);

                    // Ignore if the object is already there as an implicit reference (in which case it was created as explicit)
                    if (aReferences.FindIndex(new Predicate<ScriptAppReference>(x => (ScriptAppReference)x == curSAR)) == -1)
                    {
                        aReferences.Add(curSAR);
                    }
                }
                catch (NotFoundException)
                {
                }
            }

            // Passing false for both flags returns an empty list. Passing true for both returns
            // everything.
            return aReferences.FindAll(x => (x.Explicit == true && bExplicit == true) || (x.Explicit == false && bImplicit == true));
         }
    }
}
