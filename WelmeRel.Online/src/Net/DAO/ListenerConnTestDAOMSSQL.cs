using System.Data.SqlClient;
using NLog;
using WelmeRel.Online.Net.DAO;

namespace WelmeRel.Online.Net.DAO
{
	/// <summary>
	/// MS SQL variant with no overrides; all behaviour comes from the SQL base.
	/// </summary>
	public class ListenerConnTestDAOMSSQL : WelmeRel.Online.Net.DAO.ListenerConnTestDAOSQL
	{
	}
}
