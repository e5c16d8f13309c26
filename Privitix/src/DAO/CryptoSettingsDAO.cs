/*
 * Reads and inserts single string values in the settings table, always scoped to the
 * Privitix.Directory.SiteSettings type and the welmerelserver namespace, so DAOCrypto can load and
 * store its key. Keys and values are run through EscapeString before being placed into the SQL
 * text.
 */
#region Nameespaces

using System;

#endregion

namespace Privitix.DAO
{
    // this is a helper dao to avoid problems with DAOFactory.Instance.FindByPrimaryKey<SiteSettings> to be called from within FindByPrimaryKey
    class CryptoSettingsDAO : DAOBase
    {
        public CryptoSettingsDAO() : base((string)null)
        {

        }

        public String GetSettings(string strKey)
        {
            return (string)ExecuteScalar("SELECT value_data FROM settings WHERE bo_type='Privitix.Directory.SiteSettings' AND namespace='welmerelserver' AND value_name = '" + EscapeString(strKey) + "';");
        }

        public void InsertSetting(string strKey, String strValue)
        {
            // New rows are typed System.String with visible set to 0, and use the same bo_type and
            // namespace that GetSettings filters on, so a value inserted here is found by the next
            // lookup.
            ExecuteNonQuery(string.Format("INSERT INTO settings (bo_type, namespace, value_name, value_type, value_data, visible) VALUES ('Privitix.Directory.SiteSettings', 'welmerelserver', '{0}' ,'System.String', '{1}', 0); ", EscapeString(strKey), EscapeString(strValue)));
        }
    }
}
