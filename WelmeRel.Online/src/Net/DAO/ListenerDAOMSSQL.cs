using System.Data.SqlClient;
using Privitix.DAO;
using NLog;
using Privitix.Reflection.DAO;

namespace WelmeRel.Online.Net.DAO
{
	/// <summary>
	/// Loads listeners, based on the database table listener
	/// </summary>
	public class ListenerDAOMSSQL : ListenerDAOSQL
	{


	}
}
