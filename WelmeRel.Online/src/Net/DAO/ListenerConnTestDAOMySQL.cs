using NLog;

namespace WelmeRel.Online.Net.DAO
{
	/// <summary>
	/// MySQL variant with no overrides; all behaviour comes from the SQL base.
	/// </summary>
	public class ListenerConnTestDAOMySQL : ListenerConnTestDAOSQL
	{
	}
}
