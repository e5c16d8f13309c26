/*
 * Concrete, publicly constructible form of the abstract ProtocolVersionDAOSQL; all behaviour is
 * inherited.
 */
using System.Data.SqlClient;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Online.Net.DAO
{
	public class ProtocolVersionDAOMSSQL : ProtocolVersionDAOSQL
	{
		public ProtocolVersionDAOMSSQL()
		{
		}
	}
}
