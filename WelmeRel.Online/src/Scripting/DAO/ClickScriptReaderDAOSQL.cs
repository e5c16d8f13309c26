/*
 * Loads the click_script rows of one application and turns each row into a ClickScriptBag. The SQL
 * text reaches the base reader through m_strSQL, which GetSqlCommand returns.
 */
using System.Collections.Generic;
using Privitix.DAO;

namespace WelmeRel.Online.Scripting.DAO
{
    /// <summary>
    /// Data accesss object service for click script reader
    /// </summary>
    public class ClickScriptReaderDAOSQL : DAOReaderBase
    {
        string m_strSQL = null;
        #region Construct
        public ClickScriptReaderDAOSQL() { }
        #endregion
        protected override string GetSqlCommand() {
            return m_strSQL;
        }

        internal IEnumerable<ClickScriptBag> GetByApplication(int iApplicationID)
        {
            // This is an iterator, so this line runs only when the result is first enumerated.
            // Execute reads m_strSQL through GetSqlCommand, so the text has to be set before the
            // loop.
            m_strSQL = string.Format("SELECT * FROM click_script where application_id = {0}", iApplicationID);
            foreach (System.Data.IDataReader reader in Execute())
            {
                yield return new ClickScriptBag(
                    GetInteger(reader, "click_id"),
                    GetString(reader, "bo_type"),
                    GetInteger(reader, "application_id"),
                    GetString(reader, "name"),
                    GetString(reader, "script"),
                    GetBool(reader, "disabled"),
                    GetInteger(reader, "script_app_id"), new int[0]
                    );
            }
        }
    }//class
}//ns
