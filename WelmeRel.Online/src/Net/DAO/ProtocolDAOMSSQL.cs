/*
 * Concrete, publicly constructible form of the abstract ProtocolDAOSQL; all behaviour is
 * inherited.
 */
using System.Data.SqlClient;
using WelmeRel.Online.Net;
using Privitix.DAO;
using NLog;

namespace WelmeRel.Online.Net.DAO
{
	public class ProtocolDAOMSSQL : ProtocolDAOSQL
	{
		public ProtocolDAOMSSQL()
		{
		}
	}
}
