using Privitix.Dispatcher;
using Privitix.Threading;
using NLog;

namespace Privitix.DAO {

    /// <summary>
    /// Shared batch dispatcher
    /// </summary>
    public static class SharedBatchDispatcher {

        private static readonly object _singletonLock = new object();
        private static IDispatcher _instance;

        /// <summary>
        /// Creates the shared dispatcher on first use, sized by DAOFactory.MaxBatchConnections as
        /// read at that moment.
        /// </summary>
        internal static IDispatcher GetInstance() {
            //  The current instance
            var disp = _instance;

            // First check for null
            if (disp == null) {

                // Max connections
                var maxCon = DAOFactory.MaxBatchConnections;

                // Lock single instance
                using (var dMutex = TimedLock.Lock(_singletonLock)) {
                    // Check again under the lock. If another thread got here first, its dispatcher
                    // is returned and no second one is created.
                    if (_instance == null) {
                        disp = new Dispatcher.Dispatcher(TaskType.LongTask, maxCon, "SharedBatchDispatcher");
                        _instance = disp;
                    } else {
                        disp = _instance;
                    }
                }

            }

            return disp;
        }

        /// <summary>
        /// Disposes of the shared batch dispatcher
        /// </summary>
        internal static void Dispose() {
            // After disposal the field is null, so the next GetInstance builds a new dispatcher.
            if (_instance != null) {
                // Lock single instance
                using (var dMutex = TimedLock.Lock(_singletonLock)) {
                    if (_instance != null) {
                        _instance.Dispose();
                        _instance = null;

                    }
                }
            }
        }
        /// <summary>
        /// Gets statistics
        /// </summary>
        /// <returns>DispatcherStats</returns>
        public static DispatcherStats GetStats() {
            // Read the field once into a local, so a concurrent Dispose cannot null it between the
            // check and the call.
            var disp = _instance;
            return (disp != null) ? disp.GetStats() : new DispatcherStats();
        }

        /// <summary>
        /// Tests the queue time
        /// </summary>
        /// <returns>Queue time stats</returns>
        public static DispatcherQueueTimeStats[] TestQueueTime() {
            var disp = _instance;

            // With no dispatcher yet, an empty result is returned and none is created.
            return (disp != null) ? disp.TestQueueTime() : new DispatcherQueueTimeStats[0];
        }

    }
}
