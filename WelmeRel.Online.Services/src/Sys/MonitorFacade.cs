/*
 * Exposes runtime monitoring and tuning calls for one session id that is fixed at construction.
 * Every method first resolves a Session through GetSession for the application id. The two setters
 * also assert the _SiteAdminUILogin application privilege before writing static values on the push
 * connection classes. The reading methods delegate to a new MonitorManager on each call.
 */
using Privitix.Web.Services;
using Privitix.Directory;
using WelmeRel.Online.Services.Sys.Bags;
using Privitix.DAO;
using WelmeRel.Online.Net.Http.Push;
using Privitix.Dispatcher;

namespace WelmeRel.Online.Services.Sys
{
    public class MonitorFacade : ServiceFacadeBase
    {
        private readonly int _iSessionID;

        public MonitorFacade(int iSessionID)
        {
            _iSessionID = iSessionID;
        }

        protected override int GetSessionID
        {
            get
            {
                return _iSessionID;
            }
        }
        public bool IsRunning(int applicationId)
        {
            Session session = GetSession(applicationId);
            // The result is the negation of DAOFactory.BlockEnabled: true while blocking is off,
            // whatever the application id.
            return !DAOFactory.BlockEnabled;
        }

        /// <summary>
        /// Sets the SSE AsyncWrite mode to 'async'.
        /// </summary>
        public bool SetSSEAsyncWrite(int iApplicationID, bool async)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_SiteAdminUILogin");

            // ASYNC_WRITE is set through the type, so the change applies to the whole process and
            // not only to this session's connections. The value read back is returned.
            EventSourceConnection.ASYNC_WRITE = async;
            return EventSourceConnection.ASYNC_WRITE;
        }

         public int SetSpinCount(int iApplicationID, int count)
        {
            Session session = GetSession(iApplicationID);
            session.AssertApplicationPrivileges("_SiteAdminUILogin");

            // This follows the same pattern as SetSSEAsyncWrite: the spin count is stored on
            // HttpPushConnection for the whole process as given, and the value read back is the
            // result.
            HttpPushConnection.SPIN_COUNT = count;
            return HttpPushConnection.SPIN_COUNT;
        }
        /// <summary>
        /// Returns statistics for the roundtrip dispacher worker pools. 
        /// </summary>
        public DispatcherStats GetRoundTripDispatcherStats(int iAppID)
        {
            Session session = GetSession(iAppID);
            // The read methods only resolve the session and assert no privilege, unlike the
            // setters. Each creates its own MonitorManager.
            return new MonitorManager().GetRoundTripDispatcherStats();
        }

        public DispatcherQueueTimeStats[] TestRoundTripDispatcherQueueTime(int iAppID)
        {
            Session session = GetSession(iAppID);
            return new MonitorManager().TestRoundTripDispatcherQueueTime();
        }

        /// <summary>
        /// Returns statistics for the RPC request dispatcher worker pools. 
        /// </summary>
        public DispatcherStats GetRpcDispatcherStats(int iAppID)
        {
            Session session = GetSession(iAppID);
            return new MonitorManager().GetRpcDispatcherStats();
        }

        /// <summary>
        /// Returns number of LP / SSE-connections, their queues and timeing statistics
        /// </summary>
        public PushStats GetPushStats(int iApplicationID)
        {
            Session session = GetSession(iApplicationID);
            return new MonitorManager().GetPushStats();
        }

        /// <summary>
        /// Returns statistics for the .NET threadpool.
        /// </summary>
        public ThreadStats GetThreadStats(int iAppID)
        {
            Session session = GetSession(iAppID);
            return new MonitorManager().GetThreadStats();
        }


    }
}
