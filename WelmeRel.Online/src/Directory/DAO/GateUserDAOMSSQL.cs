namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for GateUserDAOMSSQL.
	/// </summary>
	public class GateUserDAOMSSQL : GateUserDAOSQL
	{
		public GateUserDAOMSSQL()
		{
		}
	}
}
