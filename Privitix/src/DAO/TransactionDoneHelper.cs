using System;
using System.Collections.Generic;
using NLog;

namespace Privitix.DAO {

    /// <summary>
    /// Helper class to assist in invoking callback when transactions
    /// are done. This class makes it easy to specify delegates that gets
    /// invoked in the transaction. This is particularly useful when
    /// success in transactions causes a notification to be issued to 
    /// any other service.
    /// </summary>
    public class TransactionDoneHelper {

        /// <summary>
        /// The logger
        /// </summary>
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// These fields are per thread, matching Transaction's per-thread current transaction; each
        /// thread's fields start as null.
        /// </summary>
        [ThreadStatic]
        private static Transaction.TransactionDoneHandler m_transactionDone; // Internal delegate
        [ThreadStatic]
        private static List<Transaction.TransactionDoneHandler> m_lstHandlers;

        /// <summary>
        /// Registers a new transaction done invoke handler that gets called when the
        /// native transaction has been committed or rollback.
        /// </summary>
        /// <param name="handler">The callback</param>
        public static void OnTransactionDone(Transaction.TransactionDoneHandler handler) {

            Transaction trans = Transaction.GetThreadTransaction();

            // With no transaction in progress the handler runs at once, with a null transaction
            // and success true.
            if (trans == null) {
                // Executes the handler directly
                handler.Invoke(null, true);
            } else {
                // Works around to minimize thread storage across all transactions
                if (m_lstHandlers == null)
                    m_lstHandlers = new List<Transaction.TransactionDoneHandler>();

                // Only one composite delegate per thread is attached to the transaction; later
                // registrations just add to the list.
                if (m_transactionDone == null) {
                    // Add delegate for all transaction handlers
                    m_transactionDone = (Transaction doneTrans, bool success) => {
                        try {
                            for (int i = 0; i < m_lstHandlers.Count; i++) {
                                Transaction.TransactionDoneHandler hand = m_lstHandlers[i];
                                try {
                                    hand.Invoke(doneTrans, success);
                                } catch (Exception ex) {
                                    _logger.ErrorException("Transaction Completed Handler Failed " + hand, ex);
                                }
                            }

                        } catch (Exception ex) {
                            _logger.ErrorException("Transaction Completed Handler Failed ", ex);
                        } finally {
                            // This reset runs in finally, so the next transaction on this thread
                            // gets a fresh subscription and an empty list even if a handler
                            // failed.
                            doneTrans.TransactionDone -= m_transactionDone;
                            m_transactionDone = null;
                            m_lstHandlers = new List<Transaction.TransactionDoneHandler>();
                        }
                    };
                    trans.TransactionDone += m_transactionDone;
                }

                m_lstHandlers.Add(handler);
            }
        }


    }
}
