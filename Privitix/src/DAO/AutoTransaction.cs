using System;

namespace Privitix.DAO {
    /// <summary>
    /// Makes a quick transaction
    /// </summary>
    public class AutoTransaction : IDisposable {

        /// <summary>
        /// The transaction level
        /// </summary>
        private int m_iTransactionLevel = 0;

        /// <summary>
        /// Buildsa a new autotransaction
        /// </summary>
        public AutoTransaction() {
            Transaction trans = Transaction.BeginTransaction();
            // Store the level that was current before this Begin, e.g. 0 for the first transaction
            // in the thread. Commit or Rollback brings the level back to that value.
            m_iTransactionLevel = trans.TransactionLevel - 1;
        }

        /// <summary>
        /// Called when the transaction can be completed by 
        /// committing all the data to databases.
        /// </summary>
        public void Commit() {
            Transaction trans = Transaction.GetThreadTransaction();
            trans.Commit();
        }

        /// <summary>
        /// Called when the autotransaction has been completed. The transasction will always be rollbacked,
        /// unless the commit has been called.
        /// </summary>
        public void Dispose() {
            Transaction trans = Transaction.GetThreadTransaction();
            // If the level still differs from the stored one, this scope was not closed by Commit
            // or Rollback. After the outermost Commit the thread has no transaction, so nothing
            // happens.
            if (trans == null) {
                // Do nothing. No transaction in progress
            } else if (trans.TransactionLevel != m_iTransactionLevel) {
                // Rollback! Commit() has not been called.
                trans.Rollback();
            }
        }
    }
}
