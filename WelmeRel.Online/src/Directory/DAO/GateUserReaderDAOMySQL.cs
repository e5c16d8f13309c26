namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for GateUserReaderDAOMySQL.
	/// </summary>
	public class GateUserReaderDAOMySQL : GateUserReaderDAOSQL
	{
		/// <summary>
		/// Adds nothing of its own; all behaviour comes from GateUserReaderDAOSQL.
		/// </summary>
		public GateUserReaderDAOMySQL()
		{
		}
	}
}
