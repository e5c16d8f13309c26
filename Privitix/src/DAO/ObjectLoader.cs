/*
 * Loads the rows of one named table whose key column equals a given integer or string ID, and
 * throws NotFoundException when nothing matches.
 */
using System.Text;

namespace Privitix.DAO
{
    class ObjectLoader : DAOItem
    {
        //This is the "field" that must match bo_id
        //For objects that does not have a table_id object, this must be set to something like a_table_id
        private string m_strField = null;

        #region Constructors

        public ObjectLoader(string strTable, string strField)
            : base(strTable, true)
        {
            // A null column name defaults to the table name plus "_id", so table "user" uses
            // "user_id".
            m_strField = (strField != null) ? strField : strTable + "_id";
        }
        #endregion
        #region Properties

        public string bo_type
        {
            get { return this.GetString("bo_type"); }
        }
        #endregion

        public override void LoadByID(int iID)
        {
            string strSQL = "SELECT * FROM " + this.BaseTableName + " WHERE " + m_strField + " = " + iID;
            this.Fill(strSQL);
            if (this.IsBaseEmpty)
                throw new NotFoundException("ID: " + iID + " not found in table " + this.BaseTableName);
        }

        public virtual void LoadByID(string strID)
        {
            // The string ID is passed through DAOBase.EscapeString and wrapped in single quotes,
            // while the integer overload inserts the number as it is.
            string strSQL = "SELECT * FROM " + this.BaseTableName + " WHERE " + m_strField + " = '" + DAOBase.EscapeString(strID) + "'";
            this.Fill(strSQL);
            if (this.IsBaseEmpty)
                throw new NotFoundException("ID: " + strID + " not found in table " + this.BaseTableName);
        }
    }
}
