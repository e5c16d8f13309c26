/*
 * Adds nothing to ProtocolReaderDAOSQL; its constructor only runs the base one.
 */
using System.Data.SqlClient;
using System.Data.Common;

namespace WelmeRel.Online.Directory.DAO
{
	public class ProtocolReaderDAOMSSQL : ProtocolReaderDAOSQL
	{
		public ProtocolReaderDAOMSSQL() : base()
		{
		}
	}
}
