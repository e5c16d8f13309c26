/*
 * Loads sets of rows from the msg_field_dictionary table into the DAOList base, chosen by group,
 * by device owner or by business-object type; the subclasses only supply the item type.
 */
using System;
using Privitix.DAO;

namespace Privitix.Message.DAO
{
    public abstract class MessageFieldDictionaryCollectionDAOSQL : Privitix.DAO.DAOList
    {
        private const string m_strTableName = "msg_field_dictionary";

        public MessageFieldDictionaryCollectionDAOSQL() : base(m_strTableName) { }

        public virtual void LoadByGroup(int iGroupId)
        {
            // Example: group 7 gives "... WHERE group_id = 7 ORDER BY name"; an integer needs no
            // escaping.
            string strSQL = "SELECT * FROM msg_field_dictionary WHERE group_id = " + iGroupId + " ORDER BY name";
            this.Fill(strSQL, m_strTableName);
        }

        public virtual void LoadByUserID(int iUserID)
        {
            // DISTINCT keeps a dictionary used by several of the user's devices from appearing
            // more than once.
            string strSQL = @"SELECT DISTINCT mfd.* FROM msg_field_dictionary mfd
		                        JOIN device dev ON dev.msg_field_dict_id = mfd.msg_field_dict_id
		                        WHERE dev.owner_id = " + iUserID;
            this.Fill(strSQL, m_strTableName);
        }

        public virtual void LoadByType(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("Type is null.");

            // Matches on the namespace-qualified type name, escaped before it is placed inside the
            // quoted literal.
            string strType = type.FullName;

            string strSql = "SELECT * FROM msg_field_dictionary WHERE bo_type = '" + DAOBase.EscapeString(strType) + "';";

            this.Fill(strSql, m_strTableName);
        }
    }
}
