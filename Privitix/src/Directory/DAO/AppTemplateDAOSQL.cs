/*
 * Gives row access to the app_templates table. The abstract base loads one template by id, or
 * wraps an existing DataRow, and exposes the name and description columns. The two empty
 * subclasses only supply concrete types for each database provider.
 */
using System.Data;

using Privitix.DAO;

namespace Privitix.Directory.DAO
{
    /// <summary>
    /// Summary description for AppTemplateDAOMySQL.
    /// </summary>
    public class AppTemplateDAOMySQL : AppTemplateDAOSQL
    {
        public AppTemplateDAOMySQL() : base()
        { }
    }

    /// <summary>
    /// Summary description for AppTemplateDAOMSSQL.
    /// </summary>
    public class AppTemplateDAOMSSQL : AppTemplateDAOSQL
    {
        public AppTemplateDAOMSSQL() : base()
        { }
    }

    /// <summary>
    /// Summary description for AppTemplateDAOSQL.
    /// </summary>
    public abstract class AppTemplateDAOSQL : DAOItem
    {
        private const string m_strTableName = "app_templates";
        private const string COLUMN_ID = "app_template_id";

        public AppTemplateDAOSQL() : base(m_strTableName)
        { }

        /// <summary>
        /// Copies the given row into the base table of the DataSet that the base constructor set
        /// up, so the object starts from that row's values without querying.
        /// </summary>
        public AppTemplateDAOSQL(DataRow dataRow) : base(m_strTableName)
        {
            this.DataSet.Tables[BaseTableName].ImportRow(dataRow);
        }

        public override void LoadByID(int iID)
        {
            // The integer id is concatenated into the SQL text, so an id of 7 gives a WHERE clause
            // of app_template_id = 7.
            string strCmd = "SELECT * " + " FROM " + m_strTableName + " WHERE " + COLUMN_ID + " = " + iID + ";";
            this.Fill(strCmd, m_strTableName);
            // An empty base table after Fill means no row had that id. The method then throws
            // AppTemplateNotFoundException instead of returning an empty object.
            if (this.IsBaseEmpty)
                throw new AppTemplateNotFoundException("The AppTemplate was not found.");
        }

        public virtual string Name
        {
            get { return this.GetString("name"); }
            set { this.SetString("name", value); }
        }

        public virtual string Description
        {
            get { return this.GetString("description"); }
            set { this.SetString("description", value); }
        }
    }
}
