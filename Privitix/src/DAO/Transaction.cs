using System;
using System.Text;
using NLog;

using System.Data.Common;
using Privitix.Profiling;


namespace Privitix.DAO {
    //
    // Recursive transactions!
    //
    // The transaction-object has an internal level count. The following rules applies to this
    // object:
    //  - the object is NOT the transaction itself (so no commit is made when calling Commit(), 
    //    only when level becomes 0)
    //  - The Commit and Rollback methods checks the state before commit and rollback is passed on to the database.
    //      * no commits can be called if Rollback() has been called
    //      * no commits or rollbacks can be made if the level is already zero (when this happens an exception is thrown)
    //
    // How to use the class:
    //  - call the BeginTransaction() method
    //  - do database stuff!
    //  - after successful operations, call Commit on the transaction object
    //  - after a failed operation, call Rollback on the transaction object

    /// <summary>
    /// This class is a generic interface/wrapper to all kind of native databases transactions.
    /// It uses recursive internally.
    /// 
    /// Internally it always match vendor specific transaction m_trans
    /// </summary>
    public class Transaction {

        /// <summary>
        /// The delegate for handling committed or rolledback transactions
        /// </summary>
        /// <param name="trans">The finished transaction</param>
        /// <param name="bSuccessful">True if commited, otherwise false for rollback</param>
        public delegate void TransactionDoneHandler(Transaction trans, bool bSuccessful);

        /// <summary>
        /// The loggger
        /// </summary>
        private static Logger _nlog = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The actual transaction running in this thread
        /// </summary>
        [ThreadStatic]
        private static Transaction _trans = null;

        /// <summary>
        /// Invoked when the transaction is done
        /// </summary>
        public event TransactionDoneHandler TransactionDone;

        /// <summary>
        /// Private constructor.
        /// Instantiate this class using BeginTransaction instead
        /// </summary>
        private Transaction() {
            // Each thread has its own current transaction through the ThreadStatic field;
            // constructing one makes it current for this thread.
            _trans = this;
        }

        #region Variables(s)

        /// <summary>
        /// Database transaction. Typically m_trans will contain the
        /// vendor native transaction for the native database connection.
        /// 
        /// If no transaction exists internally (i.e. no support) this
        /// implementation will lazily add a native database connection.
        /// </summary>
        private DbTransaction _Dbtrans = null;

        /// <summary>
        /// The connection associated with the native transaction
        /// </summary>
        private DAOConnector _daoConn = null;

        /// <summary>
        /// Recursive transaction level
        /// </summary>
        private int _iTransactionLevel = 0;

        /// <summary>
        /// Any Rollback sets this, and it is never cleared on this object. A new Begin is possible
        /// only after the outermost rollback has cleared the thread's transaction.
        /// </summary>
        private bool _bRollbackCalled = false;

        // Specifications of all transactions done within this transactionlevel
        StringBuilder m_sbLabels = new StringBuilder();

        #endregion
        #region Property(s)

        /// <summary>
        /// Gets the native transaction
        /// </summary>
        public DbTransaction NativeTransaction {
            get {
                // The connection and native transaction are opened only on first access. A
                // transaction that never touches them commits or rolls back without contacting the
                // database.
                if (_Dbtrans == null) {
                    // Lazily add a native database transaction        
                    DAOConnector daoConn = null;
                    try {
                        daoConn = DAOFactory.ResolveConnection();
                        daoConn.QueryString = "BEGIN Transaction";

                        // Lazily connect
                        DbTransaction dTran = null;
                        // RetryConnect is told whether this attempt was already a retry, and its
                        // result decides whether to loop.
                        bool bRetry = false;
                        do {
                            try {
                                dTran = daoConn.Connection.BeginTransaction();
                                bRetry = false;
                            } catch (Exception ex) {
                                bRetry = daoConn.RetryConnect(ex, bRetry);
                            }
                        } while (bRetry == true);

                        // These fields are set only after the transaction has started, so a
                        // failure leaves no connection on this object.
                        _Dbtrans = dTran;
                        _daoConn = daoConn;
                    } catch (Exception) {
                        // On any failure the connection is handed back and the exception
                        // propagates; the next access tries again.
                        DAOFactory.ReleaseConnection(daoConn);
                        throw;
                    }

                }
                return _Dbtrans;
            }
        }

        /// <summary>
        /// Gets the daoconnector used by the transaction
        /// </summary>
        public DAOConnector DAOConnector {
            get {
                return _daoConn;
            }
        }

        /// <summary>
        /// Gets the transaction level
        /// </summary>
        public int TransactionLevel {
            get { return _iTransactionLevel; }
        }
        #endregion
        #region Begin, Commit and Rollback

        /// <summary>
        /// Starts a new transaction or just adds to the current (recursive transaction support)
        /// </summary>
        /// <returns></returns>
        public static Transaction BeginTransaction() {
            // Nested calls reuse the thread's transaction and only raise its level, e.g. three
            // nested begins give level 3.
            Transaction trans = GetThreadTransaction();
            if (trans == null)
                trans = new Transaction();
            trans.Begin();
            return trans;
        }

        /// <summary>
        /// Instance version of BeginTransaction - avoids GetThreadTransaction look up
        /// </summary>
        internal void Begin() {
            
            // Begin fails after any rollback, so inner work cannot carry on once an inner level
            // has rolled back.
            if (_bRollbackCalled) {
                throw new RollbackException(
                    "Rollback() has been called on this transaction. No new recursive transaction can start in this thread until all old recursive transaction has made a rollback.");
            }
            _iTransactionLevel++;
        }

        /// <summary>
        /// Decreases the recursive transaction level with one and commits only if no other level exists. 
        /// Store as thread variable.
        /// </summary>
        public void Commit() {
            if (_bRollbackCalled) {
                throw new CommitException("Rollback called in this transaction. You cannot call Commit now!");
            }
            if ((_iTransactionLevel <= 0)) {
                throw new CommitException("Too many commits in recursive transaction");
            }
            // Inner levels only decrement; the database commit happens only when the level drops
            // from 1 to 0.
            if (_iTransactionLevel > 1) {
                // Just a recursive call - do not really call commit
                _iTransactionLevel--;
                return;
            } else {
                // Real commit!
                bool bCommitted = false;
                try {
                    try {
                        // The label gathers every profiling label added during the transaction,
                        // e.g. "COMMIT A+B+".
                        string commitLabel = m_sbLabels.ToString();
                        if (String.IsNullOrEmpty(commitLabel)) {
                            commitLabel = "COMMIT (empty)";
                        } else {
                            commitLabel = "COMMIT " + commitLabel;
                        }
                        ProfilerManager.Profile("UPDATE", commitLabel);

                        // the transaction is lazily added if this instance doesn't have any transaction
                        // we don't want unnecessary transactions to the database
                        if (_Dbtrans != null) {
                            // The database is committed only if NativeTransaction was ever read.
                            DAOConnector.QueryString = commitLabel;
                            _Dbtrans.Commit();
                        }
                        // This stays false if the native commit throws, so done handlers then
                        // receive false.
                        bCommitted = true;
                    } catch (Exception ex) {
                        throw new CommitException("Commit error", ex);
                    } finally {
                        ProfilerManager.EndProfile("UPDATE");
                    }
                } finally {
                    // This runs even when the commit failed: the level reaches 0, the thread's
                    // transaction is cleared and the connection is released.
                    --_iTransactionLevel; // Transaction has been closed, make sure to decrement!

                    // Mark the transaction done
                    m_TransactionDone(bCommitted);

                    if (DAOConnector != null) {
                        DAOFactory.ReleaseConnection(DAOConnector);
                    }
                }
            }
        }
        /// <summary>
        /// Rolls back, and throws the given exception (or a RollbackException) 
        /// if outer recursive transaction levels remain.
        /// </summary>
        /// <param name="ex"></param>
        public void Rollback(Exception ex) {
            Rollback();
            // If outer levels remain, the exception travels up so outer code sees the failure.
            // After the outermost rollback the method returns normally.
            if (_iTransactionLevel > 0) {
                if (ex == null)
                    ex = new RollbackException("Rollback. Exception not specified");
                throw ex;
            }
        }

        /// <summary>
        /// Decreases the recursive transaction level and rolls back only if no other level exists. 
        /// Store as thread variable
        /// 
        /// It's is recommended to use the Rollback(Exception ex) version instead to know the
        /// dangerous cause of this rollback.
        /// </summary>
        public void Rollback() {
            // The flag is set before the level check, so even a surplus Rollback blocks later
            // Commit and Begin calls.
            _bRollbackCalled = true;
            if (_iTransactionLevel <= 0) {
                // The extra decrement keeps the level below zero, so repeated surplus calls keep
                // throwing.
                _iTransactionLevel--;
                throw new RollbackException("Too many calls to Rollback() in recursive transaction");
            }

            // Inner levels only decrement; the database rollback happens only at level 1.
            if (_iTransactionLevel > 1) {
                // Just a recursive call - do not really call rollback
                _iTransactionLevel--;
            } else {
                // Real rollback
                try {
                    // These returns still run the finally block below, so the level drops,
                    // handlers receive false and any connection is released.
                    if (_Dbtrans == null)
                        return; // No transaction exists. Do nothing
                    if (_Dbtrans.Connection == null) {
                        _nlog.Error("No connection left in transaction - no rollback made");
                        return;
                    }
                    // A failed native rollback is logged, not thrown, so the cleanup below always
                    // follows.
                    try {
                        ProfilerManager.Profile("UPDATE", "ROLLBACK " + m_sbLabels.ToString());
                        _Dbtrans.Rollback();
                    } catch (Exception ex2) {
                        _nlog.ErrorException("Rollback failed", ex2);
                    } finally {
                        ProfilerManager.EndProfile("UPDATE");
                    }
                } finally {
                    --_iTransactionLevel; // Transaction has been closed, make sure to decrement!

                    // Mark the transaction done
                    m_TransactionDone(false);

                    if (DAOConnector != null) {
                        DAOFactory.ReleaseConnection(DAOConnector);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// A transaction has been finished
        /// </summary>
        /// <param name="bSuccessful">True if commited, otherwise false for rollback</param>
        private void m_TransactionDone(bool bSuccessful) {
            // Clear variables
            _trans = null;

            // The thread's transaction was cleared above, so GetThreadTransaction returns null
            // inside handlers.
            TransactionDoneHandler handler = TransactionDone;
            if (handler != null) {
                // Each handler is called separately, so one that throws is logged and the rest
                // still run. The event is emptied afterwards, so handlers fire only once.
                foreach (TransactionDoneHandler hand in handler.GetInvocationList()) {
                    try {
                        hand.Invoke(this, bSuccessful);
                    } catch (Exception ex) {
                        _nlog.ErrorException(string.Format("Delegate: {0}, target {1}", hand, hand.Target), ex);
                    }
                }
                // Clear variable
                TransactionDone = null;
            }
        }

        

        #region With(out)-DbTransaction Methods

        /// <summary>
        /// Removes exceptions
        /// </summary>
        /// <param name="ex">The exception</param>
        /// <returns>The original exception</returns>
        [Obsolete("No longer needed")]
        public static Exception WashException(Exception ex) {
            return ex;
        }

        #endregion
        #region GetThreadTransaction()

        /// <summary>
        /// Gets the current transaction
        /// </summary>
        /// <returns></returns>
        public static Transaction GetThreadTransaction() {

            if (_trans != null) {
                // A native transaction whose Connection is null is treated as finished; it is
                // dropped from the thread and the event is logged.
                if (_trans._Dbtrans != null && _trans._Dbtrans.Connection == null) {
                    _trans = null;
                    _nlog.Error("Completed transaction was left in thread!. It was now removed.");
                }
            }

            return _trans;
        }

        /// <summary>
        /// Gets a value indicating whether the native transaction is set/started
        /// </summary>
        public static bool IsNativeTransactionStarted {
            get {
                Transaction trans = GetThreadTransaction();
                // This is true only once NativeTransaction has been read on the current thread's
                // transaction.
                return trans != null && trans._Dbtrans != null;
            }
        }

        #endregion
        #region "Internal" methods 

        /// <summary>
        /// Gets the label of all queries done within this transaction
        /// </summary>
        /// <param name="strLabel">Query label type</param>
        internal void AddProfilingLabel(string strLabel) {
            // Each label is followed by "+", e.g. "A" then "B" gives "A+B+".
            m_sbLabels.Append(strLabel);
            m_sbLabels.Append("+");
        }
        #endregion
        #region ToString()

        /// <summary>
        /// Builds a string representing the state of this transaction
        /// </summary>
        /// <returns></returns>
        public override string ToString() {
            return "Transaction Level = " + _iTransactionLevel;
        }
        #endregion
    }
}
