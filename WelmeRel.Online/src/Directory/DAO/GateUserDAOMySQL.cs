namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for GateUserDAOMySQL.
	/// </summary>
	public class GateUserDAOMySQL : GateUserDAOSQL
	{
		public GateUserDAOMySQL()
		{
		}
	}
}
