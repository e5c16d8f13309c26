using System.Data.SqlClient;


using WelmeRel.Online.Message.DAO;



namespace WelmeRel.Online.Message.v5.DAO
{
	/// <summary>
	/// Creator of Message DAO's for the SQL Server implementation
	/// </summary>
	public class GateMessageDAOMSSQLFactory : GateMessageDAOFactory
	{


		#region DAO Creation methods

		/// <summary>
		/// Creates a gate message writer for the SQL server implementation
		/// </summary>
		/// <returns>GateMessageWriterDAOMSSQL</returns>
		public override IGateMessageWriterDAOSQL GetGateMessageWriterDAO()
		{
			// Each call returns a new writer; writers keep pending records, so they should not be
			// shared between points.
			return new GateMessageWriterDAOMSSQL();
		}

		

		/// <summary>
		/// Returns a GateMessageReaderDAOMSSQL
		/// </summary>
		/// <returns>GateMessageReaderDAOMSSQL</returns>
		public override GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO()
		{
			// Each call returns a new reader instance.
			return new GateMessageReaderDAOMSSQL();
		}

		#endregion



	}
}
