/*
 * Provides one process-wide DAO factory for the message subsystem, picking the MySQL or MSSQL
 * implementation from the inherited DatabaseType setting. The abstract getters list every message
 * DAO a backend must supply; callers get the shared instance through GetDAOFactory and then ask it
 * for the DAO they need. The instance is built lazily on first use and then reused for the life of
 * the process.
 */
using NLog;
using Privitix.Threading;

namespace Privitix.Message.DAO
{
    public abstract class MessageDAOFactory : Privitix.DAO.DAOFactory
    {
        /// <summary>
        /// Cached factory shared by all callers; stays null until GetDAOFactory recognizes the
        /// database type.
        /// </summary>
        private static MessageDAOFactory m_daoFactory = null;

        private static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public abstract ProviderMessageDAOSQL GetProviderMessageDAO();
        public abstract MessageQueueDAOSQL GetMessageQueueDAO();
        public abstract Privitix.Message.Sms.DAO.SmsMessageDAOSQL GetSmsMessageDAO();
        public abstract ProviderReaderDAOSQL GetProviderReaderDAOSQL();
        public abstract ProviderDAOSQL GetProviderDAOSQL();
        public abstract MessageProviderSettingsDAOSQL GetMessageProviderSettingsDAO();
        public abstract MessageFieldReaderDAOSQL GetMessageFieldReaderDAO();
        /// <summary>
        /// The name and description are handed to the constructor of the namespace DAO that is
        /// returned.
        /// </summary>
        public abstract MessageNamespaceDAOSQL GetMessageNamespaceDAO(string strName, string strDescription);
        public abstract MessageFieldDictionaryDAOSQL GetMessageFieldDictionaryDAO();
        public abstract MessageFieldWriterDAOSQL GetMessageFieldWriterDAO();
        public abstract MessageFieldDictionaryCollectionDAOSQL GetMessageFieldDictionaryCollectionDAOSQL();
        public abstract ProviderMessageReaderDAO GetProviderMessageReaderDAOSQL();
        public abstract MessageFieldWrapperWriterDAOSQL GetSingleMessageFieldWriterDAO();

        /// <returns></returns>
        public static MessageDAOFactory GetDAOFactory()
        {
            // Checked once without the lock as a fast path and again under the lock, so concurrent
            // first calls create only one factory.
            if (m_daoFactory == null)
            {
                using (TimedLock lok = TimedLock.Lock(typeof(MessageDAOFactory), "MessageDAOFactory"))
                {
                    if (m_daoFactory == null)
                    {
                        string type = DatabaseType;

                        // Only "MySQL" and "MSSQL" are matched, case-sensitively; any other value
                        // leaves the field null, so null is returned and the next call tries
                        // again.
                        switch (type)
                        {
                            case "MySQL":
                                m_daoFactory = new MessageDAOMySQLFactory();
                                break;
                            case "MSSQL":
                                m_daoFactory = new MessageDAOMSSQLFactory();
                                break;
                        }
                    }
                }
            }

            return m_daoFactory;
        }
    }
}
