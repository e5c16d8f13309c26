using System.Collections;
using System.Collections.Generic;
using System.Data;

using Privitix.DAO;

namespace Privitix.Reflection.DAO
{
    /// <summary>
    /// Base reader of loadable type instances. The subclass returns a query over loadable_type
    /// joined with its instance table; Execute yields one bag (column name to value) per row,
    /// which TypeInstanceReader turns into a LoadableType.
    /// </summary>
    public abstract class TypeInstanceReaderDAOSQL : DAOReaderBase
    {
        protected TypeInstanceReaderDAOSQL()
            : base()
        {
        }

        /// <summary>
        /// Yields the bag of every row instead of the reader itself.
        /// </summary>
        public override IEnumerable Execute()
        {
            foreach (IDataReader reader in base.Execute())
            {
                yield return CreateBag(reader);
            }
        }

        /// <summary>
        /// Copies the current row into a Dictionary&lt;string, object&gt;. Values are kept as read
        /// (DBNull included); when a name repeats in the join, the first column wins, as with
        /// IDataReader lookups by name.
        /// </summary>
        protected virtual object CreateBag(IDataReader reader)
        {
            Dictionary<string, object> dicBag = new Dictionary<string, object>();
            for (int i = 0; i < reader.FieldCount; i++)
            {
                string strName = reader.GetName(i);
                if (!dicBag.ContainsKey(strName))
                {
                    dicBag.Add(strName, reader.GetValue(i));
                }
            }
            return dicBag;
        }
    }
}
