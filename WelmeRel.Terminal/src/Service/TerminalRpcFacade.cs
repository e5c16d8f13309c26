/*
 * Serves terminal monitoring and control over JSON-RPC. TerminalRpcService methods each build a
 * fresh TerminalRpcFacade from the handler's session ID, and the query methods wrap the facade's
 * result in a SerializationWrapper with a label. Every public facade operation first asserts the
 * "_Terminal" application privilege for the given application ID. It then reaches the terminal
 * manager service plugin, the command or SMS queue readers, the direct client for sending
 * commands, or the terminal profiling target. Where the manager or profiling target is absent, the
 * queries return empty results.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.Web.Services;
using Privitix.Serialization;
using Privitix.Reflection;
using Privitix.Collections;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using Privitix.DAO;
using Privitix.Profiling;

using WelmeRel.Online;
using WelmeRel.Terminal;
using WelmeRel.Terminal.Profiler;
using WelmeRel.Terminal.UserAction;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory.Service;
using WelmeRel.Online.Net.Http;
using WelmeRel.Online.Net.Http.Rpc;
using WelmeRel.Online.Net.Direct;

using Jayrock.JsonRpc;
using NLog;

namespace WelmeRel.Terminal.Service
{
    public class TerminalRpcFacade : ServiceFacadeBase
    {
        /// <summary>
        /// Value reported through the GetSessionID override; it is whatever the constructor
        /// received.
        /// </summary>
        public int m_iSessionID = 0;

        public TerminalRpcFacade(int iSessionID)
        {
            m_iSessionID = iSessionID;
        }

        protected override int GetSessionID { get { return m_iSessionID; } }

        public IEnumerable<TerminalMessageBag> GetMessageList(
            int iApplicationID, long lngID, string strType, DateTime dtLastUpdate)
        {
          // The privilege assertion runs before anything is looked up or read.
          GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");

          TerminalManager rplManager = GetTerminalManager();

          if (rplManager != null)
          {
            // lngID is read according to strType. For "DeviceID" it is cast to int and resolved
            // through the manager to that device's terminal session; any other type takes it as a
            // terminal session ID directly. For example, strType "DeviceID" with lngID 42 looks up
            // device 42, and if no session bag comes back the ID stays 0 and the empty sequence is
            // returned.
            long lngTerminalSessionID = 0;

            if (strType == "DeviceID")
            {
              TerminalSessionBag bag = rplManager.GetTerminalSession((int)lngID);
              lngTerminalSessionID = (bag != null) ? bag.ID : 0;
            }
            else
            {
              lngTerminalSessionID = lngID;
            }

            if (lngTerminalSessionID > 0)
            {
              return rplManager.GetTerminalMessages( lngTerminalSessionID );
            }
          }
          // Reached when no terminal manager plugin is found or no positive session ID was
          // resolved.
          return Enumerable.Empty<TerminalMessageBag>();
        }

        public string SendMessage(int iApplicationID, long lngID, string strType,
            string strTransport, string strData)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");            

            // Only the exact, case-sensitive value "TerminalSessionID" selects the long
            // constructor. Any other strType casts lngID to int, so values beyond int range wrap.
            // A null strType throws NullReferenceException here.
            if (strType.Equals("TerminalSessionID"))
            {
                SendCommand(new SendRawDataCmdBuilder(lngID, strTransport, strData));
            }
            else
            {              
                SendCommand(new SendRawDataCmdBuilder((int) lngID, strTransport, strData));
            }
            return "OK";
        }

        public string DisconnectTerminalSession(int iApplicationID, long lngID)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");

            TerminalManager rplManager = GetTerminalManager();

            if ( rplManager != null )
            {
                // With no manager plugin the disconnect is skipped, and "OK" is still returned.
                rplManager.DisconnectSession(lngID);
            }
            return "OK";
        }

        public IEnumerable<CmdQueueItemBag> GetCommandQueue(int iApplicationID, int iDeviceID)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");

            // A new reader is built per call, and the queue is read for the one device ID given.
            return new CmdQueueItemReader().GetQueueListByDevice(iDeviceID);
        }

        public IEnumerable<ProviderMessageBag> GetSmsQueue(int iApplicationID, int iDeviceID)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");

            return new ProviderMessageReader().GetQueueListByDevice(iDeviceID);
        }

        public IEnumerable<TerminalSessionBag> GetSessionList(int iApplicationID,
            DateTime dtLastUsed, bool bIncludeAuthenticated)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal"); 

            TerminalManager rplManager = GetTerminalManager();

            if ( rplManager != null )
            {
                // The second argument is always true; only the last-used cutoff and the
                // authenticated flag come from the caller.
                return rplManager.GetTerminalSessions( dtLastUsed, true, 
                  bIncludeAuthenticated );
            }
          
            return Enumerable.Empty<TerminalSessionBag>();
        }

        /// <summary>
        /// Runs the built command through the direct client and returns the response the client
        /// writes to its out parameter.
        /// </summary>
        protected GenericCmd SendCommand(FRCMD cmd)
        {
            GenericCmd response = null;
            WelmeRelClientDirect.Execute(cmd, out response);
            return response;
        }

        /// <summary>
        /// Takes the first service plugin registered for the TerminalManager type in the NMEA
        /// service application singleton. It returns null when none is registered, or when the
        /// plugin under that ID is not a TerminalManager, since the as cast then yields null.
        /// </summary>
        private TerminalManager GetTerminalManager()
        {
          NmeaServiceApplication app = NmeaServiceApplication
            .GetNmeaServiceApplicationSingleton();

          ServicePluginBag[] terminalPlugins = app.GetServicePluginInformation(
            typeof(TerminalManager));

          TerminalManager terminalManager = terminalPlugins.Length == 0 ? null :
            app.GetServicePlugin(terminalPlugins[0].ID) as TerminalManager;

          return terminalManager;
        }

        public TerminalData GetProfilingItemsGroupedByHour(int iApplicationID)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");

            // Default result is hourly-bucketed TerminalData over an empty FlushList; it is
            // returned unchanged when no terminal profiling target is registered.
            TerminalData data = new TerminalData(TimeSpan.FromMinutes(60), new FlushList());
            TerminalProfilingTarget target = ProfilerManager.GetTarget(
              typeof(TerminalProfilingTarget)) as TerminalProfilingTarget;

            if (target != null)
            {
                //Do a peek so we get the latest data
                ProfilerManager.Peek(target);
                data = new TerminalData(TimeSpan.FromMinutes(60), target.FlushData);
            }

            return data;
        }

        public TerminalData GetProfilingItemsGroupedByDay(int iApplicationID)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal");

            // Same as the hourly variant except for the 24-hour span handed to TerminalData.
            TerminalData data = new TerminalData(TimeSpan.FromHours(24), new FlushList());
            TerminalProfilingTarget target = ProfilerManager.GetTarget(
              typeof(TerminalProfilingTarget)) as TerminalProfilingTarget;

            if (target != null)
            {
                //Do a peek so we get the latest data
                ProfilerManager.Peek(target);
                data = new TerminalData(TimeSpan.FromHours(24), target.FlushData);
            }

            return data;
        }

        public void ResetData(int iApplicationID)
        {
            GetSession(iApplicationID).AssertApplicationPrivileges("_Terminal"); 

            TerminalProfilingTarget target = ProfilerManager.GetTarget(
              typeof(TerminalProfilingTarget)) as TerminalProfilingTarget;

            if (target != null)
            {
                // With no profiling target registered, ResetData does nothing.
                target.Reset();
            }
        }
    }

    [Loadable(Installable = false, Description = "Terminal JSON-RPC Service")]
    public class TerminalRpcService : RpcHandler
    {
        /// <summary>
        /// Idempotent is set on the read-only queries; SendMessage, DisconnectTerminalSession and
        /// ResetData, which change state, leave it unset.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetMessageList(int appId, long lngID,
          string strType, DateTime dtLastUpdate)
        {
          // The label "terminal" names the wrapped collection in the reply; GetSessionList uses
          // the same label, the queue methods use "queue" and the profiling methods
          // "groupedChannels".
          return new SerializationWrapper(TerminalFacade.GetMessageList(appId,
            lngID, strType, dtLastUpdate), "terminal");
        }

        [JsonRpcMethod]
        public string SendMessage(int appId, long lngID, string strType,
            string strTransport, string strData)
        {
            return TerminalFacade.SendMessage(appId, lngID, strType, strTransport, strData);
        }

        [JsonRpcMethod]
        public string DisconnectTerminalSession(int appId, long lngID)
        {
            return TerminalFacade.DisconnectTerminalSession(appId, lngID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCommandQueue(int appId, int iDeviceID)
        {
            return new SerializationWrapper(
                TerminalFacade.GetCommandQueue(appId, iDeviceID), "queue");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSmsQueue(int appId, int iDeviceID)
        {
            return new SerializationWrapper(
                TerminalFacade.GetSmsQueue(appId, iDeviceID), "queue");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSessionList(int appId, DateTime dtLastUsed,
            bool bIncludeAuthenticated)
        {
          return new SerializationWrapper(TerminalFacade.GetSessionList(
            appId, dtLastUsed, bIncludeAuthenticated), "terminal");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetProfilingItemsGroupedByDay(int appId)
        {
            return new SerializationWrapper(
                TerminalFacade.GetProfilingItemsGroupedByDay(appId), "groupedChannels");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetProfilingItemsGroupedByHour(int appId)
        {
            return new SerializationWrapper(
                TerminalFacade.GetProfilingItemsGroupedByHour(appId), "groupedChannels");
        }

        [JsonRpcMethod]
        public void ResetData(int appId)
        {
            TerminalFacade.ResetData(appId);
        }

        /// <summary>
        /// Builds a new facade on every access from the handler's SessionID cast to int, so no
        /// facade state carries over from one RPC call to the next.
        /// </summary>
        public TerminalRpcFacade TerminalFacade
        {
            get
            {
                return new TerminalRpcFacade((int)SessionID);
            }
        }

        /// <summary>
        /// Namespace name reported to the RpcHandler base class.
        /// </summary>
        public override string Namespace
        {
          get { return "Terminal"; }
        }
    }
		
}
