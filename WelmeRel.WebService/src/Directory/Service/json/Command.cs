/*
 * Exposes the command facade over JSON-RPC. Each public method takes an application ID plus
 * call-specific arguments and forwards them unchanged to the CommandFacade property. Most results
 * are wrapped in a SerializationWrapper under a fixed key such as "commands", "devices", "result"
 * or "cmdQueueStatus", so the client reads the payload from that key. GetTransportsByProtocol and
 * GetCommandArgs return the facade's own wrapper, and Send and SendWithArgs return plain strings.
 * The facade is created on first use and kept for the life of the service instance; the Idempotent
 * flag is set on the query methods and left unset on the send, reset, abort and tag-edit methods.
 */
using Privitix.Json.Rpc;
using System;
using System.Security.Permissions;
using System.Security.Principal;
using System.Web.Security;
using Jayrock.JsonRpc;
using Jayrock.Json.Conversion;
using Privitix.Serialization;
using Privitix.Reflection;

using WelmeRel.Directory.Service.ViewBags;

namespace WelmeRel.Directory.Service.json
{
    [Loadable(Description = "Command JSON WebService")]
    public class Command : PluginableJsonServiceBase
    {
        #region JSON RPC Methods

        /// <summary>
        /// The payload key is "commands", while GetCommandsPerDeviceByUser below uses "devices", so
        /// clients must read a different key for each.
        /// </summary>
        [JsonRpcMethod (Idempotent=true)]
        public SerializationWrapper GetCommandsByDevice(int appId, int deviceId) 
        {
            return new SerializationWrapper(CommandFacade.GetCommandsByDevice(appId, deviceId), "commands");
        }

        [JsonRpcMethod (Idempotent=true)]
        public SerializationWrapper GetCommandsPerDeviceByUser(int appId, int deviceId) 
        {
            return new SerializationWrapper(CommandFacade.GetCommandsPerDeviceByUser(appId, deviceId), "devices");
        }
        
        /// <summary>
        /// Calls the facade's Send and wraps its result under "result". The RPC method named Send
        /// below calls ExecuteOutgoingCommand instead and returns the facade's string without a
        /// wrapper.
        /// </summary>
        [JsonRpcMethod]
        public SerializationWrapper SendAndReturn(int appId, int deviceId, string command)
        {
            return new SerializationWrapper(CommandFacade.Send(appId, deviceId, command), "result");
        }

        [JsonRpcMethod]
        public string Send(int appId, int deviceId, string command)
        {
            return CommandFacade.ExecuteOutgoingCommand(appId, deviceId, command);
        }

        /// <summary>
        /// Same shape as Send but routed to ExecuteOutgoingCommandWithArgs; strCmd is not parsed or
        /// checked here.
        /// </summary>
        [JsonRpcMethod]
        public string SendWithArgs(int appId, int deviceId, string strCmd)
        {
            return CommandFacade.ExecuteOutgoingCommandWithArgs(appId, deviceId, strCmd);
        }

        /// <summary>
        /// No range or null check is made here, so from, to and statuses reach the facade exactly
        /// as the client sent them.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetQueueList(int appId, DateTime from, DateTime to, bool filterSystemCommands, string[] statuses)
        {
            return new SerializationWrapper(CommandFacade.GetQueueList(appId, from, to, filterSystemCommands, statuses), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetQueueItems(int appId, long[] itemIds)
        {
            return new SerializationWrapper(CommandFacade.GetQueueItems(appId, itemIds), "result");
        }
        
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCommandsByDeviceType(int appId, int[] deviceTypeId, bool filterSystemCommands)
        {
            return new SerializationWrapper(CommandFacade.GetCommandsByDeviceType(appId, deviceTypeId, filterSystemCommands), "result");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetAllCommands(int appId)
        {
            return new SerializationWrapper(CommandFacade.GetAllCommands(appId), "result");
        }

        /// <summary>
        /// Both status methods wrap under "cmdQueueStatus" and differ only in which facade method
        /// they call.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetDeviceCommandStatus(int appId, int deviceId, Boolean isOutgoing)
        {
            var queueStatus = CommandFacade.GetDeviceCommandStatus(appId, deviceId, isOutgoing);
            return new SerializationWrapper(queueStatus, "cmdQueueStatus");
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetDeviceCommandStatusClient(int appId, int deviceId, Boolean isOutgoing)
        {
            return new SerializationWrapper(CommandFacade.GetDeviceCommandStatusClient(appId, deviceId, isOutgoing), "cmdQueueStatus");
        }

        /// <summary>
        /// No exception is caught in this class, so a facade failure in any of these void methods
        /// propagates to the JSON-RPC layer instead of returning a status.
        /// </summary>
        [JsonRpcMethod]
        public void ResetCommandQueue(int appId, int deviceId, Boolean isOutgoing)
        {
            CommandFacade.ResetCommandQueue(appId, deviceId, isOutgoing);
        }

        [JsonRpcMethod]
        public void ResetCommandQueueEx(int appId, int deviceId, Boolean isOutgoing, string queueName)
        {
            CommandFacade.ResetCommandQueueEx(appId, deviceId, isOutgoing, queueName);
        }

        [JsonRpcMethod]
        public void AbortCommand(int appId, int deviceId, int queueId)
        {
            CommandFacade.AbortCommand(appId, deviceId, queueId);
        }

        /// <summary>
        /// The facade already returns a SerializationWrapper here, so the payload key is chosen by
        /// the facade, not by this method.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTransportsByProtocol(int appId, string protocolId)
        {
            return CommandFacade.GetTransportsByProtocol(appId, protocolId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCommandArgs(int appId, int queueId)
        {
            return CommandFacade.GetCommandArgs(appId, queueId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCommandTags(int appId)
        {
            return new SerializationWrapper(CommandFacade.GetCommandTags(appId), "result");
        }

        [JsonRpcMethod]
        public void SaveCommandTag(int appId, CommandTagBag commandBag)
        {
            CommandFacade.SaveCommandTag(appId, commandBag);
        }

        [JsonRpcMethod]
        public void RemoveCommandTag(int appId, int iCommandTagID)
        {
            CommandFacade.RemoveCommandTag(appId, iCommandTagID);
        }

        /// <summary>
        /// Typed as JsonCommandFacade while the property below exposes the CommandFacade base type;
        /// it stays null until the first property read.
        /// </summary>
        private JsonCommandFacade m_CommandFacade = null;
        /// <summary>
        /// Builds one JsonCommandFacade per service instance on first read and returns that same
        /// object to every later call. It is virtual, so a subclass can return a different facade.
        /// </summary>
        protected virtual CommandFacade CommandFacade
        {
            get
            {
                if (m_CommandFacade == null)
                {
                    m_CommandFacade = new JsonCommandFacade();
                }
                return m_CommandFacade;
            }
        }
        #endregion //JSON RPC Methods
        #region overrides
        /// <summary>
        /// Namespace and Url override the base service's values, naming the service "Command" with
        /// the relative path "Services/Command.ashx".
        /// </summary>
        public override string Namespace
        {
            get { return "Command"; }
        }

        public override string Url
        {
            get { return "Services/Command.ashx"; }
        }
        #endregion
    }
}
