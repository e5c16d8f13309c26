/*
 * Reads attributes attached to a user by joining attribute with user_attribute on attribute_id and
 * filtering on user_id. Each query is stored in m_strSQL, which GetSqlCommand hands to the base
 * reader, so the field must be set before ExecuteAttributeReader runs.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;

namespace Privitix.Directory.DAO
{
	public abstract class UserAttributeReaderDAOSQL : AttributeReaderDAO
    {
        private String m_strSQL;

        public UserAttributeReaderDAOSQL()
            : base() { }

        /// <summary>
        /// As an iterator, this sets the query, with its extra filter on the full name of T, and
        /// casts each row only once the result is enumerated.
        /// </summary>
        public IEnumerable<Attribute<T>> GetAttributesByUser<T>(int iUserID)
        {
            m_strSQL = "SELECT * FROM attribute a JOIN user_attribute ua ON a.attribute_id = ua.attribute_id WHERE a.attribute_type = '" + DAOBase.EscapeString(typeof(T).FullName) + "' AND ua.user_id = " + iUserID;
            foreach (AttributeBase attr in ExecuteAttributeReader())
                yield return (Attribute<T>)attr;
        }

        public IEnumerable<AttributeBase> GetAttributesByUser(int iUserID)
        {
            m_strSQL = "SELECT * FROM attribute a JOIN user_attribute ua ON a.attribute_id = ua.attribute_id WHERE ua.user_id = " + iUserID;
            return this.ExecuteAttributeReader();
        }

        protected override string GetSqlCommand()
        {
            return m_strSQL;
        }
    }
}
