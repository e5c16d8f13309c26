/*
 * Adds nothing to ProtocolReaderDAOSQL; its constructor only runs the base one.
 */
using System.Data.OleDb;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class ProtocolReaderDAOMySQL : ProtocolReaderDAOSQL
	{

		public ProtocolReaderDAOMySQL() : base()
		{
		}

	}
}
