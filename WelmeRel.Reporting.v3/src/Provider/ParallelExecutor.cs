/*
 * Runs one report data provider on several threads at once and blocks the caller until they
 * finish. The constructor prepares a provider instance and context for each thread, and Process
 * starts one thread per pair, all sharing one coordinator, then waits on _evtCompleted. The last
 * worker to increment _WorkerThreadsCompleted sets the event, while a worker hit by a
 * non-reporting exception calls Dispose, which aborts the others and sets the event early. Process
 * then disposes the executor and rethrows the coordinator's exception.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Threading;
using WelmeRel.Online;
using System.Threading;
using Privitix.Configuration;
using WelmeRel.Reporting.v3.Job;
using Privitix.Profiling;

namespace WelmeRel.Reporting.v3.Provider
{
    public class ParallelExecutor : IDisposable
    {
        private static readonly NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();
        
        ManualResetEvent _evtCompleted;
        /// <summary>
        /// Each worker that passes the disposed check increments it once; Dispose compares it with
        /// _numberOfThreads to decide whether to abort threads.
        /// </summary>
        private int _WorkerThreadsCompleted = 0;
        List<System.Threading.Thread> _workerThreads = new List<System.Threading.Thread>();
        List<ParalellTaskContext> _lstParalellTaskContext = new List<ParalellTaskContext>();
        int _numberOfThreads = 0;

        private ReportDataProvider _provider;
        private ReportDataProviderContext _context;
        private ReportProcessingCoordinator _coordinator;

        public event ReportDataProvider.ProgressHandler OnUpdateProgress;

        /// <summary>
        /// Constructor for ParallelExecutor class
        /// </summary>
        public ParallelExecutor(ReportDataProvider provider, ReportDataProviderContext context, int numberOfThreads)
        {
            _provider = provider;
            _context = context;
            _numberOfThreads = numberOfThreads;

            // Each thread gets its own provider instance and a context copied from the caller's
            // Period, Parameters, ApplicationID and IsBatch, so workers share neither; because of
            // the as cast, ProviderInstance is null when the created item is not a
            // ReportDataProvider.
            for (int iIndex = 0; iIndex < _numberOfThreads; iIndex ++)
            {                
                _lstParalellTaskContext.Add(new ParalellTaskContext()
                {
                    ProviderInstanceContext = 
                        new ReportDataProviderContext(_context.Period, _context.Parameters, _context.ApplicationID)
                        { IsBatch = _context.IsBatch },                    
                    ProviderInstance = BOItem.CreateBoItem("reportv3_data_provider", "report_data_provider_id", _provider.ID) as ReportDataProvider
                });                
            }            
        }

        public void AttachStatistics(List<JobHandle> handles)
        {
            // Each worker context opens its own statistics entry, which is attached to every
            // handle: 3 threads and 2 handles give 6 attachments. Workers flush these statistics
            // when they finish.
            foreach (var item in _lstParalellTaskContext)
            {
                int statisticsID = item.ProviderInstanceContext.Statistics.Begin(item.ProviderInstance.Name);
                handles.ForEach(_handle => new JobLog().AttachStatistics(_handle.ID, statisticsID));
            }
        }

        public void Process()
        {           
            ProfilerManager.ProfileOneShot("Reporting", _provider.Name + "[threads: " + _numberOfThreads + "]");            

            _coordinator = ReportProcessingCoordinator.BuildCoordinator(_provider, _context, _numberOfThreads);

            Exception exProcess = null;

            try
            {
                // Reset before any thread starts, so only this run's increments count toward the
                // total.
                _WorkerThreadsCompleted = 0;
                _evtCompleted = new ManualResetEvent(false);

                foreach (var item in _lstParalellTaskContext)
                {
                    // The thread is listed before it starts so that Dispose can find it to abort.
                    Thread thread = ProcessAsync(item.ProviderInstance, item.ProviderInstanceContext, _coordinator, OnUpdateProgress, _numberOfThreads);
                    _workerThreads.Add(thread);
                    thread.Start();
                }

                // Released by the last worker to finish or by Dispose after a failure.
                _evtCompleted.WaitOne();

                // Read before the finally block disposes the coordinator, and thrown only after
                // cleanup.
                exProcess = _coordinator.GetProcessingException();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                this.Dispose();
            }

            if (exProcess != null)
                throw exProcess;
        }

        private System.Threading.Thread ProcessAsync(ReportDataProvider provider, ReportDataProviderContext context, ReportProcessingCoordinator coordinator, 
            ReportDataProvider.ProgressHandler progressHandler, int totalThreads)
        {            
            //Grab the current Session before creating a new thread, otherwise, the new thread will have 
            //an empty Session.
            int sessionUserID = 0;
            int sessionApplicationID = 0;
            Privitix.Directory.Session session;
            if (Privitix.Directory.Session.TryGetCurrentSession(out session))
            {
                // Only the IDs are kept; a userID of 0 means no session was found, and the worker
                // then creates none.
                sessionUserID = session.UserID;
                sessionApplicationID = session.ApplicationID;
            }

            Thread instance = new System.Threading.Thread(new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // A worker started after disposal returns here without opening a round trip or
                    // incrementing the counter.
                    if (_isDisposed) return;


                    DAOFactory.StartRoundTrip(DAOFactory.PoolID.SharedBatch);
                    try
                    {
                        if (sessionUserID > 0)
                        {
                            //Because the session isn't copied in the above TryGetCurrentSession method
                            //We need to copy the userID and recreate the session
                            GateUser user = new WelmeRel.Online.GateUser();
                            user.LoadByID(sessionUserID);
                            Privitix.Directory.Session newSession = new Privitix.Directory.AuthenticationManager().CreateSession(user, "void");
                            newSession.ApplicationID = sessionApplicationID;
                        }

                        // The handler is attached for this call only; the finally removes it and
                        // flushes this worker's statistics even when Process throws.
                        provider.OnUpdateProgress += progressHandler;

                        try
                        {
                            provider.Process(context, coordinator);
                        }
                        finally { provider.OnUpdateProgress -= progressHandler; context.Statistics.Flush(true); }

                    }
                    catch (ReportingException ex)
                    {
                        // A ReportingException is only recorded, and the other workers keep
                        // running.
                        coordinator.RegisterException(ex);
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is registered before the remaining workers are
                        // aborted, so the released caller finds it.
                        coordinator.RegisterException(ex);
                        // Dispose does not abort the calling thread, so this worker still reaches
                        // the finally block and increments the counter.
                        this.Dispose();
                    }
                    finally
                    {
                        try
                        {
                            // Failures here are swallowed so they cannot skip the counter below.
                            Session.EndSessionRoundTrip();
                            DAOFactory.EndRoundTrip("Reporting Worker");
                        }
                        catch { }

                        // Only the increment that equals the total sets the event: with 4 threads,
                        // the fourth worker to finish sees 4 and releases Process.
                        if (Interlocked.Increment(ref _WorkerThreadsCompleted) == totalThreads)
                        {                   
                            _evtCompleted.Set();
                        }
                    }
                }
                catch (ThreadAbortException) { /* This is normal during a report cancel, so just swallow */ }
                catch (Exception ex)
                {
                    _nlog.ErrorException("Parallel processing report failure", ex);
                }
            }));

            return instance;
        }

        /// <summary>
        /// Volatile so that workers can read it without taking _disposeLock.
        /// </summary>
        private volatile bool _isDisposed = false;
        private object _disposeLock = new object();
         
        public void Dispose()
        {
            // Process and a failing worker may both call Dispose; the lock serialises them, and
            // the flag makes later calls return at once.
            using (TimedLock.Lock(_disposeLock))
            {
                if (_isDisposed)
                    return;

                // If any threads didn't finish, abort them.
                if (_WorkerThreadsCompleted != _numberOfThreads)
                {                   
                    foreach (System.Threading.Thread thrd in _workerThreads)
                    {
                        if (thrd.IsAlive)
                            if (thrd.ManagedThreadId != Thread.CurrentThread.ManagedThreadId)
                                thrd.Abort();
                    }
                }

                _workerThreads.Clear();

                if (_coordinator != null)
                    _coordinator.Dispose();

                if (_evtCompleted != null)
                    _evtCompleted.Set();

                _isDisposed = true;
            }
        }

        private class ParalellTaskContext
        {
            public ReportDataProvider ProviderInstance { get; set; }
            public ReportDataProviderContext ProviderInstanceContext { get; set; }
        }
    }
}
