using System;
using System.Net;
using System.IO;
using Privitix.Configuration;
using Privitix.Directory;
using Privitix.DAO;
using NLog;
using Jayrock.Json;
using Privitix.Web.Services.Json;
using System.Threading;
using Privitix.Reflection;
using System.Web;
using Privitix.Serialization;
using Privitix.Web;
using System.Net.Security;
using Privitix.Profiling;
using Privitix.Cache;

namespace Privitix
{
    /// <summary>
    /// An IMirrored mutation Propagator. The IMirrored implementation creates a concrete
    /// or pluggable mirrorer that propagates changback and forth between running nodes.
    /// </summary>
    public abstract class Mirrorer
    {
        private IMirrored _mirrored;
        /// <summary>
        /// Per-thread flag. PropagateChanges refuses to run while it is set on the calling thread.
        /// </summary>
        [ThreadStatic]
        public static bool Mirroring = false;
        /// <summary>
        /// Propagates the changes that happened to the instance _mirrored to its siblings.
        /// </summary>
        /// <param name="argument">A MirroredMutatedArgument that contains the class, assembly names, and a dynamic list of arguments.</param>
        public abstract void PropagateChanges(MirroredMutatedArgument argument);

        /// <summary>
        /// Constructor for this class. Initializes the mirrored instance to be used as the instance affected by the mutation.
        /// This constructor is inteded to be used by descendant classes.
        /// </summary>
        /// <param name="mirrored">The IMirrored instance that will be propagated</param>
        public Mirrorer(IMirrored mirrored)
        {
            _mirrored = mirrored;
        }

        /// <summary>
        /// A getter property for the Mirrored instance.
        /// </summary>
        public IMirrored Mirrored
        {
            get { return _mirrored; }
        }
    }

    /// <summary>
    /// An IMirrored mutation Propagator. The IMirrored implementation creates a concrete
    /// or pluggable mirrorer that propagates changback and forth between running nodes.
    /// This Mirrorer will traverse the RPC boundary via JSON-RPC.
    /// </summary>
    public class RPCMirrorer : Mirrorer
    {
        /// <summary>
        /// Process-wide switch. While it is true, PropagateChanges does nothing.
        /// </summary>
        public static bool DISABLE_MIRRORING = false;
        /// <summary>
        /// Shared by all instances and threads. It is set after the local URL succeeds, so later
        /// calls skip the primary URL. It is cleared again when an attempt fails.
        /// </summary>
        private static bool _PREFERLOCAL = false;
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="mirrored">The instance to be mirrored.</param>
        public RPCMirrorer(IMirrored mirrored)
            : base(mirrored)
        {
        }

        /// <summary>
        /// Propgates the mutation changes by mirroring the change to the remote instances that are
        /// in the BLL when using the RPC Interface (JSON-RPC)
        /// </summary>
        /// <param name="argument">A MirroredMutatedArgument that contains the class, assembly names, and a dynamic list of arguments.</param>
        public override void PropagateChanges(MirroredMutatedArgument argument)
        {
            // These silent exits come before the circular check, so a blocked or disabled state
            // returns even while Mirroring is set.
            if (DAOFactory.BlockEnabled)
                return;
            if (DISABLE_MIRRORING)
                return;

            if (Mirroring)
                throw new Exception(string.Format("Circular Mirroring: {0}", argument.ToJSONString()));

            if (this.Mirrored != null && this.Mirrored.EnableMirroring)
            {
                Session session;
                // Without a current session, nothing is scheduled and the change is not
                // propagated.
                if (Session.TryGetCurrentSession(out session))
                {
                    // Propagation runs only after the transaction finishes, and only when it
                    // succeeded, so rolled-back changes are never sent.
                    TransactionDoneHelper.OnTransactionDone(delegate(Transaction _transaction, bool _success)
                    {
                        if (_success)
                        {
                            // Outside a web request on the default pool, the call is moved to a
                            // pool thread. Otherwise it runs inline in the callback.
                            if (HttpContext.Current == null && DAOFactory.RoundTripPoolID == DAOFactory.PoolID.Default)
                            {
                                propagateChangesAsync(Session.CurrentSession, argument);
                            }
                            else
                            {
                                PropagateChangesRpc(argument);
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Moves the job to a different thread, making sure previous thread tie ups are CLEARED!
        /// Do not use HttpContext in this delegate... Not thread-safe and not guarenteed!
        /// </summary>
        /// <param name="session">The session object for the current instance.</param>
        /// <param name="argument">A MirroredMutatedArgument that contains the class, assembly names, and a dynamic list of arguments.</param>
        private void propagateChangesAsync(Session session, MirroredMutatedArgument argument)
        {
            try
            {
                // This profile span covers only queuing the work item, not the RPC that runs
                // later.
                Privitix.Profiling.ProfilerManager.Profile("Rpc", "PropagateChangesAsync");
                //we have to move the Database work to a different thread, to ensure ThreadPool cannot move
                //the requests to a different thread right after it has read the metadata from the Database.
                ThreadPool.QueueUserWorkItem(delegate(object state)
                {
                    try
                    {
                        // A pool thread has neither the Rpc pool nor the session, so both are set
                        // up here. Exceptions are logged and not rethrown from the worker thread.
                        using (new AutoRoundTrip(DAOFactory.PoolID.Rpc))
                        {
                            Session.StartSessionRoundTrip(session);
                            this.PropagateChangesRpc(argument);
                        }
                    }
                    catch (Exception e)
                    {
                        m_nlog.ErrorException("Async RpcMirrorer failed", e);
                    }
                    finally
                    {
                        Session.EndSessionRoundTrip();
                    }
                });
            }
            finally
            {
                Privitix.Profiling.ProfilerManager.EndProfile("Rpc");
            }
        }
        protected virtual void PropagateChangesRpc(MirroredMutatedArgument argument)
        {
            Privitix.Profiling.ProfilerManager.Profile("Rpc", "PropagateChanges");
            Privitix.Profiling.ProfilerManager.Profile("Rpc", this.Mirrored.GetType().Name);
            Exception firstTryException = null;

            try
            {

                // we create the method with its named parameters then
                JsonObject joMethodParameters = new JsonObject();
                // The appId is read from the current session, so a session must be active on this
                // thread.
                joMethodParameters.Put("appId", Session.CurrentSession.ApplicationID);
                joMethodParameters.Put("argument", Serialization.Json.ToJsonObject(argument));

                bool bSuccess = false;
                // Tries the primary URL unless an earlier call fell back to local. Its exception
                // is kept and logged only if the local attempt also fails.
                if (!_PREFERLOCAL)
                {
                    try
                    {
                        string strURL = GetURL(false); // pri WS
                        m_doRequest(strURL, joMethodParameters);
                        bSuccess = true;
                    }
                    catch (Exception e)
                    {
                        firstTryException = e;
                        // could not successfully invoke remote method, we move on to second try.
                    }
                }
                if (!bSuccess)
                {
                    // we give it a try with the other URL, the URL pointing to the node itself
                    string strLocalURL = GetURL(true); // URL agains local WS
                    m_doRequest(strLocalURL, joMethodParameters);
                    // Set only after the local URL succeeds. A primary success leaves the flag
                    // false.
                    _PREFERLOCAL = true;
                }
            }
            catch (Exception e)
            {
                Privitix.Profiling.ProfilerManager.Profile("Rpc", "Retry");
                // Once both URLs fail, the next call starts with the primary URL again. Errors are
                // only logged, so the caller never sees them.
                _PREFERLOCAL = false;
                if (firstTryException != null)
                {
                    m_nlog.ErrorException(firstTryException.GetType().ToString(), firstTryException);
                }
                m_nlog.ErrorException(e.GetType().ToString(), e);
                string strDirection = HttpContext.Current == null ? "Service -> IIS" : "IIS -> Service";
                m_nlog.Error(String.Format("Failed to propagate changes for IMirrored: {0}, Direction: {1}, First URL: {2} Secondary URL: {3}", argument, strDirection, GetURL(false), GetURL(true)));
            }
            finally
            {
                Privitix.Profiling.ProfilerManager.EndProfile("Rpc");
            }
        }
        private void m_doRequest(string strURL,JsonObject joMethodParameters)
        {
            HttpWebRequest oRequest = JsonRequest.SetupWebRequest(Session.CurrentSession, strURL, "MirroredHasMutated", joMethodParameters);
            // The 10000 ms limit applies to GetResponse.
            oRequest.Timeout = 10000; // we wait for 10 seconds.

            using (HttpWebResponse oResponse = (HttpWebResponse)oRequest.GetResponse())
            {
                HandleResponse(oResponse);
            }
        }
        private string GetURL(bool bLocalURL)
        {
            string strURL;

            // The direction follows HttpContext: the service calls the IIS handler System.ashx,
            // and IIS calls the service's /System endpoint.
            if (HttpContext.Current == null)
            {
                // service->IIS
                strURL = Privitix.Web.Environment.GetIISServiceBaseURL(bLocalURL) + "/System.ashx";
            }
            else
            {
                // IIS->service
                strURL = Privitix.Web.Environment.GetRpcServiceBaseURL(bLocalURL) + "/System";
            }
            return strURL;
        }
        private void HandleResponse(HttpWebResponse response)
        {
            // GetResponse already throws WebException for error statuses, so this branch catches
            // other non-200 success codes such as 204.
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JsonObject joResponse = new JsonObject();

                using (Stream oStream = response.GetResponseStream())
                using (StreamReader responseReader = new StreamReader(oStream))
                using (JsonTextReader jsonReader = new JsonTextReader(responseReader))
                    joResponse.Import(jsonReader);

                // A 200 reply with a non-null "error" member still counts as a failure, which
                // triggers the fallback URL or logging.
                if (joResponse["error"] != null)
                    throw new Exception(string.Format("Response contains JSON error: {0}", joResponse["error"]));
            }
            else
                throw new Exception("Response StatusCode is not 200. Code: " + response.StatusCode);
        }
    }
}
