/*
 * Holds one msg_namespace row. The constructor seeds its name and description, and the properties
 * map its columns. The two load methods fill it by id or by exact name and throw NotFoundException
 * when nothing matches.
 */
using Privitix.DAO;


namespace Privitix.Message.DAO
{
	public class MessageNamespaceDAOSQL : DAOItem
	{
		#region MemberVariables

		//Constant for the namespace table name
		private const string m_strTableName = "msg_namespace";

		#endregion
		#region Construction
		/// <summary>
		/// Name and Description are set on the item as it is built, before any load.
		/// </summary>
		public MessageNamespaceDAOSQL(string strName, string strDescription) : base("msg_namespace")
		{
			Name = strName;
			Description = strDescription;
		}
		#endregion

		#region NamespaceType_Members

		public virtual string Name 
		{
			set 
			{
				SetString(m_strTableName, "name", value);
			}
			get 
			{
				return GetString(m_strTableName, "name");
			}
		}

		public virtual string Description 
		{
			set 
			{
				SetString(m_strTableName, "description", value);
			}
			get 
			{
				return GetString(m_strTableName, "description");
			}
		}

		public virtual string ProtocolID 
		{
			set 
			{
				// Uses the overload without a table name, unlike Name and Description.
				SetString("protocol_id", value);
			}
			get 
			{
				return GetString("protocol_id");
			}
		}


		public override void LoadByID(int iID)
		{
			string strSQL = "SELECT * FROM msg_namespace WHERE msg_ns_id = " + iID;

			Fill(strSQL);

			if (IsBaseEmpty)
				throw new NotFoundException("Namespace not found");
		}

		public virtual void LoadByName(string strName)
		{
			// Matches the name as given after escaping. An empty result throws, with the name in
			// the message.
			string strSQL = "SELECT * FROM msg_namespace WHERE name = '" + DAOBase.EscapeString(strName) + "'";

			Fill(strSQL);

			if (IsBaseEmpty)
				throw new NotFoundException("Namespace not found " + strName);
		}

		#endregion

		// Overriding the base method (reimplemented) to return 'null' for indicating that this 
		// class has no 'BOType' associated with it in the directory tables
		public override string BOType
		{
			get
			{
				return null;
			}
			set
			{
				// NOP
			}
		}
	}
}
