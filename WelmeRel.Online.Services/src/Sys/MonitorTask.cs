/*
 * Writes a snapshot of push, thread-pool and dispatcher statistics to the profiling.Monitor log
 * each time the scheduler runs it. Execute does all of its work inside an AutoRoundTrip on the
 * default DAO pool. It reads each group of statistics from one MonitorManager and logs every value
 * as its own Info line, labelled with the field name.
 */
using System;
using Privitix.Scheduling;
using Privitix.DAO;

namespace WelmeRel.Online.Services.Sys
{
    public class MonitorTask : IScheduledTask
    {
        /// <summary>
        /// The logger is named profiling.Monitor, so these lines can be routed or filtered apart
        /// from other log output.
        /// </summary>
        private static readonly NLog.Logger _nLog = NLog.LogManager.GetLogger("profiling.Monitor");


        public void Execute(ITaskExecutionContext context)
        {
            // The using block disposes the AutoRoundTrip when it ends, also when a statistics call
            // throws.
            using (new AutoRoundTrip(DAOFactory.PoolID.Default, null, null))
            {
                MonitorManager monitor = new MonitorManager();
                
                var ps = monitor.GetPushStats();

                _nLog.Info(String.Format("AvgLPQueueSize: {0}", ps.AvgLPQueueSize));
                _nLog.Info(String.Format("AvgLPQueueSizeNP: {0}", ps.AvgLPQueueSizeNP));
                _nLog.Info(String.Format("AvgSSEQueueSize: {0}", ps.AvgSSEQueueSize));
                _nLog.Info(String.Format("AvgSSEQueueSizeNP: {0}", ps.AvgSSEQueueSizeNP));
                _nLog.Info(String.Format("lpThreadsInUse: {0}", ps.lpThreadsInUse));
                _nLog.Info(String.Format("sseThreadsInUse: {0}", ps.sseThreadsInUse));
                _nLog.Info(String.Format("totalThreadsInUse: {0}", ps.totalThreadsInUse));
                _nLog.Info(String.Format("sseCount: {0}", ps.sseCount));
                _nLog.Info(String.Format("lpCount: {0}", ps.lpCount));

                var ts = monitor.GetThreadStats();

                _nLog.Info(String.Format("Worker: {0}", ts.Worker));
                _nLog.Info(String.Format("MaxWorker: {0}", ts.MaxWorker));
                _nLog.Info(String.Format("Working: {0}", ts.Working));
                _nLog.Info(String.Format("IO: {0}", ts.IO));
                _nLog.Info(String.Format("MaxIO: {0}", ts.MaxIO));
                _nLog.Info(String.Format("IOWorking: {0}", ts.IOWorking));
                _nLog.Info(String.Format("UsedHardwareThreads: {0}", ts.UsedHardwareThreads));
                _nLog.Info(String.Format("UsedPoolThreads: {0}", ts.UsedPoolThreads));

                var rt = monitor.GetRoundTripDispatcherStats();

                // One line is written per worker, as worker id then queue length: worker 3 with 7
                // queued logs "RoundTripDispatcher: 3 - 7".
                foreach (var worker in rt.Workers)
                {
                    _nLog.Info(String.Format("RoundTripDispatcher: {0} - {1}", worker.WorkerID, worker.QueueLength));
                }

                var ap = monitor.GetRpcDispatcherStats();

                // The RPC request dispatcher uses the same per-worker format, and no line is
                // written when Workers is empty.
                foreach (var worker in ap.Workers)
                {
                    _nLog.Info(String.Format("RpcRequestDispatcher: {0} - {1}", worker.WorkerID, worker.QueueLength));
                }
            }
        }
    }
}
