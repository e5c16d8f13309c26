using System.Collections;
using System.Data;
using Privitix.Threading;

namespace Privitix.DAO
{
	public abstract class DAOReaderCache : DAOReaderBase
	{
		protected abstract object	CreateBag(IDataReader reader);

		public DAOReaderCache()
			: base(true)
		{
		}

        /// <summary>
        /// This method will execute the query against the database and return a list
        /// containing all the items as returned from DAOReaderBase.GetSQLCommand(). Consequently
        /// the resultset of DAOReaderBase will be discarded. Note however that this class will include NULL:s in the list.
        /// </summary>
        /// <returns>An non-enumerable list containing all the results from the query.</returns>
        public override IEnumerable Execute()
		{
			// Rows are materialised into bags while the reader is open, so the connection is
			// released before the caller sees any result; null bags are kept.
			IList  list  =	new ArrayList();

			foreach (IDataReader reader in base.Execute())
			{
				list.Add(CreateBag(reader));
			}
			return list;
		}

        /// <summary>
        /// This method will execute the query against the database and return a list
        /// containing all the items as returned from DAOReaderBase.GetSQLCommand(). Consequently
        /// the resultset of DAOReaderBase will be discarded. The returned list is enumerable in a thread-safe manner.
        /// </summary>
        /// <returns>An enumerable list containing all the results from the query.</returns>
        public virtual IEnumerable SafeExecute()
        {
            IList list = (IList)this.Execute();

            // DynamicIterator wraps the fully built list, so enumeration needs no open connection.
            return new DynamicIterator(list);
        }
	}
}
