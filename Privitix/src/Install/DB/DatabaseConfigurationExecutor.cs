/*
 * Runs database configuration through the DAO for the step from the old version to the new one, on
 * both install and upgrade. When a thread transaction is open, the setup is deferred to that
 * transaction's completion handler; otherwise it runs at once. A failure in the deferred path is
 * logged, and this loadable's type information is then removed permanently from the type
 * collection.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix.DAO;
using Privitix.Reflection;
using Privitix.Install.DB.DAO;

namespace Privitix.Install.DB
{
    [Privitix.Reflection.Loadable(Description="Performe Database setup operations that cannot be done with standard modules", Installable=true), Privitix.Reflection.BaseType]
    public class DatabaseConfigurationExecutor : ILoadable {

        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        public DatabaseConfigurationExecutor() { }

        /// <summary>
        /// Loading needs no work; only Install and Upgrade do anything.
        /// </summary>
        public void Load(LoadableType loadableType) { }

        public virtual void Install(LoadableType loadableType)
        {
            DoSetup(loadableType);
        }

        public virtual void Upgrade(LoadableType loadableType)
        {
            DoSetup(loadableType);
        }

        protected void DoSetup(LoadableType loadableType)
        {
            Transaction transaction = Transaction.GetThreadTransaction();
            if(transaction != null)
            {
                // Setup runs when the transaction reports that it is done, whatever bSuccessful
                // says; errors inside the handler are logged and lead to the clean-up below
                // instead of reaching a caller.
                transaction.TransactionDone += (trans, bSuccessful) =>
                {
                    try
                    {
                        // Both version strings are parsed by System.Version; a string it cannot
                        // parse throws, and here that lands in the catch below.
                        DbConfigDAO.DoSetup(new Version(loadableType.OldVersion), new Version(loadableType.Version));
                    }
                    catch (Exception ex)
                    {
                        m_nlog.Error("Error performing Database Setup. Message = {0} Try clean up.", ex);
                        // Clean-up loads the types registered under this object's runtime type,
                        // removes this loadable's type information permanently and saves the
                        // collection.
                        TypeCollection typeCollection = new TypeCollection();
                        typeCollection.LoadByBaseType(GetType());
                        typeCollection.RemoveTypeInfoPermanently(loadableType);
                        typeCollection.Update();
                    }
                };
            }
            else
            {
                // With no thread transaction, setup runs synchronously and any exception reaches
                // the caller of Install or Upgrade.
                DbConfigDAO.DoSetup(new Version(loadableType.OldVersion), new Version(loadableType.Version));
            }
        }


        public List<Type> Dependencies { get { return null; } }


        private DatabaseConfigurationDAOSQL m_DAO = null;
        /// <summary>
        /// Created once, on first use, from the install DAO factory and then reused; virtual, so a
        /// subclass can supply a different DAO.
        /// </summary>
        protected virtual DatabaseConfigurationDAOSQL DbConfigDAO
        {
            get {
                if (m_DAO == null)
                {
                    m_DAO = InstallDBDAOFactory.GetDAOFactory().GetDatabaseConfigurationDAO();
                }

                return m_DAO;
            }
        }
    }
}
