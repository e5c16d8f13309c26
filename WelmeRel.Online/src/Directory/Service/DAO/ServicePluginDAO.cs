using Privitix.DAO;
using System.Data.Common;
using Privitix.Reflection.DAO;
using Privitix.Reflection;

namespace WelmeRel.Online.Directory.Service.DAO
{
    /// <summary>
    /// DAO class for ServicePlugin
    /// </summary>
    public class ServicePluginDAO : TypeInstanceDAOSQL
    {
                
        private string m_strTableName = "service_plugin";

        #region constructors
        /// <summary>
        /// Instantiates a new instance of ServicePluginDAO
        /// </summary>
        public ServicePluginDAO()
            : base()
        {
            AddTable(m_strTableName);
        }
        #endregion

        public override void LoadByID(int iID)
        {
            // The query is built by concatenation, but the value is an int, so only a number is
            // inserted.
            string strSql = "SELECT * FROM " + m_strTableName + " WHERE service_plugin_id = " + iID;
            Fill(strSql, m_strTableName);
            // No row means the ID does not exist, which is reported as NotFoundException including
            // the ID.
            if (IsBaseEmpty)
            {
                throw new NotFoundException(iID + " ServicePlugin not found");
            }
        }

        /// <summary>
        /// Gets or sets whether a Service Plugin is enabled or not
        /// </summary>
        public bool Enabled
        {
            get
            {
                // Reads the enabled column of the service_plugin table. ServicePlugin.Install
                // defaults it to false.
                return GetBool(m_strTableName, "enabled");
            }
            set
            {
                SetBool(m_strTableName, "enabled", value); 
            }
        }
    }
}
