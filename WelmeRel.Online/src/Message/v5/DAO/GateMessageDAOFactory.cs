using System.Data.SqlClient;


using Privitix.DAO;
using Privitix.Threading;
using Privitix.Message;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message.v5.DAO
{
	/// <summary>
	/// The concrete factory is chosen once from DAOFactory.DatabaseType and cached for the process.
	/// </summary>
	public abstract class GateMessageDAOFactory : DAOFactory
	{
		private static GateMessageDAOFactory m_gateMessageDaoFactory = null;

		/// <summary>
		/// Get the GateMessageDAOFactory. Uses the configuration packet to determine
		/// which factory to create.
		/// </summary>
		public static GateMessageDAOFactory GetDAOFactory()
		{
			// Checked again inside the lock so two threads cannot both create a factory.
			if (m_gateMessageDaoFactory == null)
			{
				using (Privitix.Threading.TimedLock.Lock(typeof(GateMessageDAOFactory), "GateMessageDAOFactory"))
				{
					if (m_gateMessageDaoFactory == null)
					{
						// A database type other than "MySQL" or "MSSQL" leaves the field null, so
						// null is returned and the switch runs again on the next call.
						switch (DAOFactory.DatabaseType)
						{
							case "MySQL":
								m_gateMessageDaoFactory = new GateMessageDAOMySQLFactory();
								break;
							case "MSSQL":
								m_gateMessageDaoFactory = new GateMessageDAOMSSQLFactory();
								break;
						}

						
					}
				}
			}
			
			return m_gateMessageDaoFactory;
		}


		/// <summary>
		/// Protected consructor which will be called by the sub classes.
		/// </summary>
		protected GateMessageDAOFactory()
		{
		}

		/// <summary>
		/// Get the MessageDAOWriter associated with this factory.
		/// </summary>
		/// <returns>GateMessageDAOWriter</returns>
		public abstract IGateMessageWriterDAOSQL GetGateMessageWriterDAO();


		
		/// <summary>
		/// Returns a Gatemessagereader.
		/// </summary>
		/// <returns>A Gatemessage reader</returns>
		public abstract GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO();

	}


}
