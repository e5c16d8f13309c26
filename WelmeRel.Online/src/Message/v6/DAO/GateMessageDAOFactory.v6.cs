/*
 * Supplies the v6 gate message reader and writer DAOs through one process-wide factory chosen from
 * DatabaseType. GetDAOFactory creates the factory on first use under a timed lock and caches it in
 * a static field.
 */
using Privitix.DAO;
using WelmeRel.Online.Message.DAO;

namespace WelmeRel.Online.Message.v6.DAO
{
    public abstract class GateMessageDAOFactoryV6 : DAOFactory
    {
        public abstract WelmeRel.Online.Message.DAO.IGateMessageWriterDAOSQL GetGateMessageWriterDAO();
        public abstract WelmeRel.Online.Message.DAO.GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO();

        private static GateMessageDAOFactoryV6 m_gateMessageDaoFactory = null;

        public static GateMessageDAOFactoryV6 GetDAOFactory()
        {
			// Double-checked: the unlocked test skips the lock once the factory exists, and the
			// test repeated inside the lock stops two threads from both creating one.
			if(m_gateMessageDaoFactory == null)
			{
	            using (Privitix.Threading.TimedLock.Lock(typeof(GateMessageDAOFactoryV6), "GateMessageDAOFactory"))
	            {
					if(m_gateMessageDaoFactory == null)
					{
			            string strDatabaseType = DatabaseType;

			            // Any value other than "MySQL" or "MSSQL" leaves the field null, so null
			            // is returned and the next call tries again.
			            switch (strDatabaseType)
			            {
			                case "MySQL" :
			                    m_gateMessageDaoFactory = new GateMessageDAOMySQLFactoryV6();
			                    break;
			                case "MSSQL" :
			                    m_gateMessageDaoFactory = new GateMessageDAOMSSQLFactoryV6();
			                    break;
			            }
			        }
			    }
			}

			return m_gateMessageDaoFactory;
        }
    }

    public class GateMessageDAOMSSQLFactoryV6 : GateMessageDAOFactoryV6
    {
        public override IGateMessageWriterDAOSQL GetGateMessageWriterDAO()
        {
            return new GateMessageWriterDAOSQLV6();
        }

        public override GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO()
        {
            return new GateMessageReaderDAOMSSQLV6();
        }
    }

	public class GateMessageDAOMySQLFactoryV6 : GateMessageDAOFactoryV6
	{
		public override IGateMessageWriterDAOSQL GetGateMessageWriterDAO()
		{
			// Both database variants share the same writer class; only the reader class differs.
			return new GateMessageWriterDAOSQLV6();
		}

		public override GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO()
		{
			return new GateMessageReaderDAOMySQLV6();
		}
	}

}
