/*
 * Loads a single click_script row into the base item and exposes its columns as typed properties.
 * Each loader builds a SELECT, passes it to Fill, then checks IsBaseEmpty and throws
 * NotFoundException if no row came back. Every property reads and writes its column by name
 * through the base item's Get and Set helpers.
 */
using Privitix.IO;
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Privitix;
using Privitix.DAO;

namespace WelmeRel.Online.Scripting.DAO
{
    /// <summary>
    /// Row wrapper over the click_script table, keyed by click_id.
    /// </summary>
    public class ClickScriptDAOSQL : DAOItem
    {
        public ClickScriptDAOSQL()
            : base("click_script")
        {
        }

        /// <summary>
        /// Throws NotFoundException when no row matches.
        /// </summary>
        public override void LoadByID(int iID)
        {
            // The ID is an int, so formatting it straight into the SQL cannot inject text.
            String strSQL = String.Format("SELECT * FROM click_script WHERE click_id = {0}", iID);

            Fill(strSQL);

            // This check has to follow Fill, because IsBaseEmpty reflects what that call loaded.
            if (IsBaseEmpty)
            {
                throw new NotFoundException(String.Format("Click script ID = {0} not found", iID));
            }
        }

        /// <summary>
        /// Loads only when ID, application and BO type all match. A null BO type is searched as an
        /// empty string.
        /// </summary>
        public void Load(int iID, int iApplicationID, string strBOType)
        {
            // Only the BO type is escaped, since it is the one string value placed inside quotes;
            // both IDs are ints.
            String strSQL = String.Format("SELECT * FROM click_script WHERE click_id = {0} and application_id = {1} and bo_type = '{2}'", iID, iApplicationID, DAOBase.EscapeString(strBOType ?? String.Empty));

            Fill(strSQL);

            if (IsBaseEmpty)
            {
                // The message uses strBOType as passed, so a null BO type shows as empty quotes.
                throw new NotFoundException(String.Format("Click script ID = {0} AppID = {1} BOType = '{2}' not found", iID, iApplicationID, strBOType));
            }
        }

        public String Script
        {
            get { return GetString("script"); }
            set { SetString("script", value); }
        }

        public String Name
        {
            get { return GetString("name"); }
            set { SetString("name", value); }
        }

        public int ApplicationID
        {
            get { return GetInteger("application_id"); }
            set { SetInteger("application_id", value); }
        }

        public bool Disabled
        {
            get { return GetBool("disabled"); }
            set { SetBool("disabled", value); }
        }
        /// <summary>
        /// AppScriptReaderDAOSQL filters click scripts by this column to find those belonging to a
        /// script app.
        /// </summary>
        public int ScriptAppID
        {
            get { return GetInteger("script_app_id"); }
            set { SetInteger("script_app_id", value); }
        }
    }
}
