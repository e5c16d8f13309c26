/*
 * MSSQL namespace DAO that passes its name and description to the base.
 */
using Privitix.DAO;


namespace Privitix.Message.DAO
{
	public class MessageNamespaceDAOMSSQL : MessageNamespaceDAOSQL
	{
		public MessageNamespaceDAOMSSQL(string strName, string strDescription) : base(strName, strDescription)
		{}
	}
}
