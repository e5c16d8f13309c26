/*
 * MySQL namespace DAO that passes its name and description to the base.
 */
using Privitix.DAO;

namespace Privitix.Message.DAO
{
	public class MessageNamespaceDAOMySQL : MessageNamespaceDAOSQL
	{
		public MessageNamespaceDAOMySQL(string strName, string strDescription) : base(strName, strDescription)
		{}
	}
}
