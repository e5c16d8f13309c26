using System.Data.SqlClient;


using WelmeRel.Online.Message.DAO;



namespace WelmeRel.Online.Message.v5.DAO
{
	/// <summary>
	/// Creator of Message DAO's for the MySQL implementation
	/// </summary>
	public class GateMessageDAOMySQLFactory : GateMessageDAOFactory
	{
		#region DAO Creation methods

		/// <summary>
		/// Creates a gate message writer for the MySQL server implementation.
		/// </summary>
		/// <returns>GateMessageWriterDAOMySQL</returns>
		public override IGateMessageWriterDAOSQL GetGateMessageWriterDAO()
		{
			// Each call returns a new writer; writers keep pending records, so they should not be
			// shared between points.
			return new GateMessageWriterDAOMySQL();
		}

		

		/// <summary>
		/// Returns a GateMessageReaderDAOMySQL
		/// </summary>
		/// <returns>GateMessageReaderDAOMySQL</returns>
		public override GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO()
		{
			// Each call returns a new reader instance.
			return new GateMessageReaderDAOMySQL();
		}

		#endregion



	}
}
