/*
 * Gathers runtime monitoring numbers: one entry per connection from the application's push
 * listeners, snapshot stats from the round-trip and HTTP request dispatchers, and thread-pool
 * counts. Each call builds a fresh result from the live objects, and nothing is cached or kept
 * between calls.
 */
using System;
using Privitix.Web.Services;
using Privitix.Directory;
using WelmeRel.Online.Services.Sys.Bags;
using Privitix.DAO;
using System.Threading;
using System.Diagnostics;
using WelmeRel.Online.Net.Http.Push;
using Privitix.Dispatcher;
using WelmeRel.Online.Net;
using WelmeRel.Online.Net.Http;

namespace WelmeRel.Online.Services.Sys { 
    public class MonitorManager {


        public PushStats GetPushStats()
        {
            PushStats stats = new PushStats();

            foreach (HttpPushListener listener in NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetPushListeners())
            {
                // Listeners that are not EventSourceListener are counted as long-polling.
                string sType = listener is EventSourceListener ? "SSE" : "LP";

                // Each connection of each listener becomes one entry, so listeners without
                // connections add nothing and the list may end up empty.
                foreach (HttpPushConnection con in listener.GetConnections())
                {
                    // TimeBetweenSends turns stored ticks into milliseconds rounded to two places,
                    // so 15000 ticks give 1.5. Pooled is true when the connection is not valid.
                    stats.Connections.Add(
                        new ConnectionStats()
                        {
                            Type = sType,
                            QueueLength = con.QueueLength,
                            PacketCount = con.LastSentID,
                            MessageCount = con._iMessageCount,
                            ID = con.ID,
                            Pooled = !con.IsValid,
                            TimeBetweenSends = Math.Round(TimeSpan.FromTicks(con._iLastProcessTime).TotalMilliseconds, 2),
                            ProcessingTime = Math.Round(con._processTime,2),
                            LastPacketSize = con._iLastPacetSize,
                            ThreadCount = con._iActiveThreads
                        }
                    );
                }
            }

            return stats;
        }

        public DispatcherStats GetRoundTripDispatcherStats()
        {
            return RoundTripDispatcher.GetStats();
        }

        public DispatcherQueueTimeStats[] TestRoundTripDispatcherQueueTime()
        {
            return RoundTripDispatcher.TestQueueTime();
        }

        public DispatcherStats GetRpcDispatcherStats()
        {
            return GenericHttpListenerBase.HttpRequestDispatcher.GetStats();
        }

        public ThreadStats GetThreadStats()
        {
            int worker;
            int io;

            // These are the threads still free, which the subtraction below needs together with
            // the maximums.
            ThreadPool.GetAvailableThreads(out worker, out io);

            int maxWorker;
            int maxIO;

            ThreadPool.GetMaxThreads(out maxWorker, out maxIO);

            // UsedPoolThreads is max minus available worker threads, so 32767 max with 32760 free
            // gives 7. UsedHardwareThreads counts every thread of the process, not only pool
            // threads.
            return new ThreadStats()
            {
                Worker = worker,
                IO = io,
                MaxWorker = maxWorker,
                MaxIO = maxIO,
                UsedHardwareThreads = Process.GetCurrentProcess().Threads.Count,
                UsedPoolThreads = maxWorker - worker
            };
        }
    }

}
