/*
 * Reads msg_field rows that are not soft-deleted, in four ways: by namespace, by device
 * definition, all at once, or as the fields that an application's dictionaries map to. Each public
 * method stores its SQL in m_strSQL and then enumerates Execute. The GetSqlCommand override hands
 * that stored text back, and CreateBag turns each reader row into a MessageField. Because the
 * methods are iterators, a query is stored only when enumeration starts, and every method shares
 * the one field.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using Privitix.DAO;

namespace Privitix.Message.DAO
{
	// This class is SQL database instance specific (descendants are SQL instance specific)
	public abstract class MessageFieldReaderDAOSQL : DAOReaderCache
	{
		#region MemberVariables
		private string m_strSQL = null;
		#endregion


		#region Construction
		public MessageFieldReaderDAOSQL()
		{
		}
		#endregion


		#region PublicMethods
		public virtual IEnumerable<MessageField> GetMessageFieldByNamespace(string strNamespace)
		{
			// Only records whose kind is null or 'message_record' are taken. The join through
			// msg_namespace lets the caller pass the namespace name instead of its id.
			m_strSQL = "SELECT * FROM msg_field mf INNER JOIN msg_namespace ns " +
				"ON ns.msg_ns_id = mf.msg_ns_id WHERE ns.name = '" +	DAOReaderBase.EscapeString(strNamespace) + "' AND (kind IS null OR kind = 'message_record')  " +
						"AND (mf.deleted IS NULL OR mf.deleted = 0)";
			
			foreach(MessageField msg in Execute())
			{
				yield return msg;
			}
		}

		public virtual IEnumerable<MessageField> GetByDeviceDefinition(int iDeviceDefinitionId)
		{	
			// The device definition filter sits in the join condition, and the WHERE clause only
			// drops soft-deleted fields.
			m_strSQL = "SELECT mf.* FROM msg_field mf " +
						" JOIN " +
						" device_def_field ddmf" +
						" ON mf.msg_field_id = ddmf.msg_field_id " +
						"AND ddmf.dev_def_id = " +iDeviceDefinitionId  + 
						" WHERE (mf.deleted IS NULL OR mf.deleted = 0)";
			
			foreach(MessageField msg in Execute())
			{
				yield return msg;
			}
		}

		public virtual IEnumerable<MessageField> LoadAll()
		{
			m_strSQL = "SELECT * FROM msg_field WHERE deleted IS NULL OR deleted = 0";
			foreach(MessageField msg in Execute())
			{
				yield return msg;
			}
		}

		public virtual IEnumerable<MessageField> GetMapped(int iApplicationID, IEnumerable<int> tagIDs) 
		{
			// The two queries have the same shape. This one finds fields that are the output of
			// dictionary entries, and the next finds fields that are the output of dictionary
			// scripts. UNION merges them and drops rows that both find.
			string strSQLDictionaryScripts =
				"SELECT mf.* FROM msg_field mf " +
				"JOIN msg_field_dictionary_entry mfds " +
					"ON mfds.out_msg_field_id = mf.msg_field_id AND (mf.deleted IS NULL OR mf.deleted = 0)" +
				"JOIN msg_field_dictionary mfd " +
					"ON mfd.msg_field_dict_id = mfds.msg_field_dict_id " +
				"JOIN groups g " +
					"ON mfd.group_id = g.group_id ";
			
			string strSQLMsgDictionaryScripts =
				"SELECT mf.* FROM msg_field mf " +
				"JOIN msg_field_dictionary_script mfds " +
					"ON mfds.out_msg_field_id = mf.msg_field_id AND (mf.deleted IS NULL OR mf.deleted = 0)" +
				"JOIN msg_field_dictionary mfd " +
					"ON mfd.msg_field_dict_id = mfds.msg_field_dict_id " +
				"JOIN groups g " +
					"ON mfd.group_id = g.group_id ";

			string strTagFilters = string.Empty;

			if (tagIDs != null)
			{
				List<int> list = new List<int>(tagIDs);

				if (list.Count > 0)
				{
					strTagFilters = "JOIN device dev ON dev.msg_field_dict_id = mfd.msg_field_dict_id " +
							"LEFT JOIN tag_users tu ON tu.user_id = dev.owner_id " +
							"WHERE tu.tag_id IN " + DAOBase.BuildWhereInSQLString(tagIDs) + " ";
				}
			}

			// The application filter opens the WHERE clause only when no tag filter has done so.
			// With a null or empty tag list and application 7, each branch ends with WHERE
			// g.application_id = 7 and has no device join, so dictionaries with no device count
			// too. With tags, each branch ends with WHERE tu.tag_id IN ... AND g.application_id =
			// 7.
			string strApplicationFilters = string.IsNullOrEmpty(strTagFilters) ? "WHERE " : "AND ";
			strApplicationFilters = strApplicationFilters + "g.application_id = " + iApplicationID + " ";

			m_strSQL = strSQLDictionaryScripts + strTagFilters + strApplicationFilters + "UNION " + strSQLMsgDictionaryScripts + strTagFilters + strApplicationFilters;
			foreach(MessageField msg in Execute())
			{
				yield return msg;
			}
		}
		#endregion


		#region SQLReaderMemberImplementation

		protected override string GetSqlCommand()
		{
			return m_strSQL;
		}

		protected override object CreateBag(IDataReader reader)
		{
			return MessageFieldReader.ReaderToMessageField(reader, 0);
		}

		#endregion
	}

}
