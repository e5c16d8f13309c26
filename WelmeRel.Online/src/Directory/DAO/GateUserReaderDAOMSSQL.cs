namespace WelmeRel.Online.Directory.DAO
{
	/// <summary>
	/// Summary description for GateUserReaderDAOMSSQL.
	/// </summary>
	public class GateUserReaderDAOMSSQL : GateUserReaderDAOSQL
	{
		/// <summary>
		/// Adds nothing of its own; all behaviour comes from GateUserReaderDAOSQL.
		/// </summary>
		public GateUserReaderDAOMSSQL()
		{
		}
	}
}
