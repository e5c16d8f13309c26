/*
 * A JSON-RPC service that exposes directory, tag, device-definition, command-queue, gate-message
 * and link-script operations. Each public method is marked as a JsonRpcMethod, takes appId first
 * and forwards its arguments to one of two facades: DirectoryFacade for most calls and
 * CommandFacade for command queues and transports. Some facade calls already return a
 * SerializationWrapper, which is passed back unchanged. Others return a bare object, which this
 * class wraps under a fixed key such as "result", "data" or "deviceDefinitions"; clients read the
 * value from that key. Both facades are created the first time they are used and are then kept on
 * the service instance. The two user-update polls are the only methods that catch an error
 * themselves.
 */
using Privitix.Json.Rpc;
using System;
using System.Web;
using Privitix.Collections;
using Privitix.Web;
using Privitix.DAO;
using Privitix.Directory;
using Privitix.Directory.Security;
using Privitix.Serialization;
using Privitix.Templating;
using WelmeRel.Online;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Link;
using WelmeRel.Online.Link.Scripting;
using WelmeRel.Online.Message;
using Jayrock.Json;
using Jayrock.JsonRpc;
using Jayrock.Services;
using Session=Privitix.Directory.Session;
using WelmeRel.Online.Net.Http.Rpc;

namespace WelmeRel.Directory.Service.json
{
    /// <summary>
    /// This is a service for talking with the Directory.
    /// </summary>
    public class Directory : JsonServiceBase
    {
        /// <summary>
        /// Every public method takes appId first and hands it to a facade, which resolves the
        /// caller's session from the request cookie.
        /// </summary>
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper Login( int appId, string strUserName, string strPassword, bool bStaySignedIn )
        {
            // The facade builds the reply wrapper, so this method does not wrap the result again.
            return DirectoryFacade.Login(appId, strUserName, strPassword, bStaySignedIn);
        }

        /// <summary>
        /// Unlike Login, this is not marked Idempotent, so it is declared as a call that changes
        /// state.
        /// </summary>
        [JsonRpcMethod]
        public void Logout( int appId )
        {
            // There is no return value. An exception thrown by the facade reaches the client
            // through the JSON-RPC layer as an error reply.
            DirectoryFacade.Logout(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetSessionContext(int appId)
        {
            // The facade's wrapper is returned unchanged, so its key and contents are decided
            // there.
            return DirectoryFacade.GetSessionContext(appId);
        }

        /// <summary>
        /// Returns a plain bool, which is serialized as a JSON boolean with no wrapper key.
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public bool ApplicationIsUpdating( int appId, int iApplicationID )
        {
            return DirectoryFacade.ApplicationIsUpdating(appId, iApplicationID);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetCommandByID( int appId, int iQueueItemID ) {

            // The command bag is wrapped under the key "result", the same key the other
            // single-item lookups use.
            CmdQueueItemBag oCmd = DirectoryFacade.GetCommandByID( appId, iQueueItemID );
            // The facade returns a bare CmdQueueItemBag rather than a wrapper, so the service adds
            // the "result" key here.
            return new SerializationWrapper(oCmd, "result");
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetVehicleTrackerApplications( int appId )
        {

            // Same wrapping as GetCommandByID: the facade result goes under "result".
            return new SerializationWrapper(DirectoryFacade.GetVehicleTrackerApplications(appId), "result");
        }

        /// <summary>
        /// Returns a list of users without the property userbag. <see cref="Privitix.Directory.UserBase"/>
        /// </summary>
        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUsersEligibleForImpersonation(int appId, int iApplicationID)
        {
            // The facade builds the wrapper itself, so the reduced user objects are returned as it
            // shaped them.
            return DirectoryFacade.GetUsersEligibleForImpersonation(appId, iApplicationID);
        }

        #region Directory Users

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUsersInGroup( int appId, string groupName, int viewId )
        {
            // groupName and viewId are forwarded unchanged, so both the group lookup and the view
            // filtering happen in the facade.
            return DirectoryFacade.GetUsersInGroup(appId, groupName, viewId);
        }

        // it's important to return diff's since if the user is not authorized
        // to see this user, for example, or parent and we are not allowed to return
        // this user back to the client view
        [JsonRpcMethod(Idempotent = true), RoundTrip]
        public SerializationWrapper GetUpdatedUsersInGroup(int appId, string groupName, int start, int stop, int viewId, DateTime since)
        {
            // Both update polls use the same fallback when the directory cannot be reached: an
            // empty list instead of an error.
            try
            {
                // Only ConnectionException is caught. Any other exception from the facade still
                // reaches the client as an RPC error.
                return DirectoryFacade.GetUpdatedUsersInGroup(appId, groupName, start, stop, viewId, since);
            }
            catch (ConnectionException)
            {
                // The reply is stamped with the caller's own since value, so the next poll asks
                // for the same window again and no change is skipped.
                return new SerializationWrapper(Enumerable.Empty<GateUserBag>(), "result", since);
            }
        }

        /// <summary>
        /// start, stop and since are forwarded unchanged, so paging and the time window are
        /// interpreted by the facade.
        /// </summary>
        [JsonRpcMethod(Idempotent=true), RoundTrip]
        public SerializationWrapper GetUpdatesForUsersInGroup( int appId, int start, int stop, int viewId, DateTime since )
        {
            try
            {
                // Same connection fallback as GetUpdatedUsersInGroup, but this method has no group
                // name, so the facade picks the users.
                return DirectoryFacade.GetUpdatesForUsersInGroup(appId, start, stop, viewId, since);
            }
            catch(ConnectionException)
            {
                // Echoes since back, so a failed poll does not move the client's watermark
                // forward.
                return new SerializationWrapper(Enumerable.Empty<GateUserBag>(), "result", since);
            }
        }

        /// <summary>
        /// Clients call this by the name SetPassword, but the work is done by the facade's
        /// ChangePassword. It is not marked Idempotent.
        /// </summary>
        [JsonRpcMethod]
        public void SetPassword( int appId, string oldPassword, string password )
        {
            // Takes the old password as well, so the facade can check it before it accepts the new
            // one.
            DirectoryFacade.ChangePassword( appId, oldPassword, password );
        }

        

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUsersInTag( int appId, string strTagName )
        {
            // The tag is named by a string here. GetUsersInTags below takes numeric tag IDs
            // instead.
            return DirectoryFacade.GetUsersInTag(appId, strTagName);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUsersInTags( int appId, int[] tagsID )
        {
            // The ID array is handed over as received. How a null or empty array is handled is
            // left to the facade.
            return DirectoryFacade.GetUsersInTags( appId, tagsID );
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUsersInUserTypes( int appId, int[] userTypesID ) {
            // Follows the same pattern as GetUsersInTags, with user type IDs in place of tag IDs.
            return DirectoryFacade.GetUsersInUserTypes(appId, userTypesID);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUserByDefaultDriverID( int appId, int iDefaultDriverID )
        {
            // Looks up a user by default driver ID and returns the facade's wrapper unchanged.
            return DirectoryFacade.GetUserByDefaultDriverID(appId, iDefaultDriverID);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetCurrentApplications( int appId )
        {
            // Takes only appId, so the facade works out the current applications from the caller's
            // context.
            return DirectoryFacade.GetCurrentApplications(appId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetUsersByApplicationID( int appId, int iApplicationID )
        {
            // The facade's wrapper is returned as is, in the same way as
            // GetUsersEligibleForImpersonation.
            return DirectoryFacade.GetUsersByApplicationID(appId, iApplicationID);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetUserTemplates(int appId)
        {
            // The facade returns a bare template list, so it is wrapped under "result" here.
            return new SerializationWrapper(DirectoryFacade.GetUserTemplates(appId), "result");
        }
        #endregion

        #region Tag
        
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetApplicationTags( int appId )
        {
            // Tag reads in this region pass the facade's wrapper through unchanged, and only the
            // parameters differ.
            return DirectoryFacade.GetApplicationTags( appId );
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetApplicationTagsByApplication( int appId, int iApplicationID )
        {
            // Filters tags by one application ID.
            return DirectoryFacade.GetApplicationTagsByApplication( appId, iApplicationID );
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetApplicationIdsByApplicationTag( int appId, int iApplicationTagID )
        {
            // Goes the other way from GetApplicationTagsByApplication: it returns application IDs
            // for one tag.
            return DirectoryFacade.GetApplicationIdsByApplicationTag( appId, iApplicationTagID );
        }

        /// <summary>
        /// Marked not idempotent because every call creates another tag. A client must not resend
        /// this call on retry, or it gets duplicate tags.
        /// </summary>
        [JsonRpcMethod(Idempotent=false)]
        public int CreateApplicationTag( int appId, string strApplicationTagName )
        {
            // The int the facade returns is sent back to the client as a bare JSON number.
            return DirectoryFacade.CreateApplicationTag( appId, strApplicationTagName );
        }

        [JsonRpcMethod]
        public bool ModifyApplicationTag( int appId, int iApplicationTagID, string strApplicationTagName ) {
            // The bool from the facade is returned directly as the outcome of the rename.
            return DirectoryFacade.ModifyApplicationTag(appId, iApplicationTagID, strApplicationTagName);
        }

        [JsonRpcMethod]
        public bool RemoveApplicationTag( int appId, int iApplicationTagID )
        {
            // Like ModifyApplicationTag, it is not marked Idempotent, and the facade's bool is
            // returned unchanged.
            return DirectoryFacade.RemoveApplicationTag( appId, iApplicationTagID );
        }

        [JsonRpcMethod]
        public bool AssignApplication( int appId, int iApplicationTagID, int iApplicationID )
        {
            // Links a single application to a single tag. AssignApplications below handles a whole
            // array in one call.
            return DirectoryFacade.AssignApplication( appId, iApplicationTagID, iApplicationID );
        }

        [JsonRpcMethod]
        public bool UnassignApplication( int appId, int iApplicationTagID, int iApplicationID )
        {
            // The reverse of AssignApplication, with the same argument order: tag ID first, then
            // application ID.
            return DirectoryFacade.UnassignApplication( appId, iApplicationTagID, iApplicationID );
        }

        /// <summary>
        /// bClean is passed straight through. Its effect on tags already assigned is decided by the
        /// facade.
        /// </summary>
        [JsonRpcMethod]
        public bool AssignApplications( int appId, int iApplicationTagID, int[] arrApplicationIDs, bool bClean )
        {
            // The array is forwarded as received, including any duplicate or empty entries.
            return DirectoryFacade.AssignApplications( appId, iApplicationTagID, arrApplicationIDs, bClean );
        }

        #endregion

        #region Message field Mapper

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeviceDefinitionsByProtocol(int appId, string strProtocolID)
        {
            // The list is wrapped under "deviceDefinitions" so it matches the other device
            // definition lookups.
            return new SerializationWrapper(DirectoryFacade.GetDeviceDefinitionsByProtocol( appId, strProtocolID ), "deviceDefinitions");
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeviceDefinitions(int appId, string groupName)
        {
            // Shares the "deviceDefinitions" key with the other definition lookups, so the client
            // reads all of them the same way.
            return new SerializationWrapper(DirectoryFacade.GetDeviceDefinitions(appId), "deviceDefinitions");
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeviceDefinitionByMessageFieldDictionaries(int appId, int[] iMessageFieldDictionaryIDs)
        {
            // Selects definitions by an array of message field dictionary IDs, wrapped under the
            // same key.
            return new SerializationWrapper(DirectoryFacade.GetDeviceDefinitionByMessageFieldDictionaries(appId, iMessageFieldDictionaryIDs), "deviceDefinitions");
        }

        [JsonRpcMethod(Idempotent=true)]
        public DeviceDefinition GetDeviceDefinition( int appId, string groupName, int fieldDictionaryId )
        {
            // Returns a DeviceDefinition object directly, with no wrapper key, so the JSON layer
            // serializes the object itself.
            return DirectoryFacade.GetDeviceDefinition(appId, fieldDictionaryId);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetMessageFieldsByNamespace( int appId, string groupName, string strNamespace )
        {
            // The facade builds the wrapper for the fields in the namespace given.
            return DirectoryFacade.GetMessageFieldsByNamespace( appId, strNamespace );
        }

        [JsonRpcMethod(Idempotent=true)]
        public DeviceDefinitionMapperCollection GetFieldDictionaries(int appId, string groupName)
        {
            // Returns the collection directly rather than inside a SerializationWrapper.
            return DirectoryFacade.GetFieldDictionaries(appId);
        }

        /// <summary>
        /// The parallel arrays are passed on in the same order. Their lengths and pairing are
        /// checked, if at all, by the facade.
        /// </summary>
        [JsonRpcMethod]
        public void EditMessageFieldDictionary(int appId, string groupName, int id, string name, string description, int[] arrInFieldIds, int[] arrOutFieldIds,
			string[] arrMultiplicator, double[] arrConstant, bool[] arrSaveOnChange, int deviceDefinitionId, int[] arrScriptOutFieldIds, string[] arrScripts, 
            string[] arrEditorContexts, JsonObject jsonTripDefinition)
        {
            // Edits the dictionary named by id. SetMessageFieldDictionary has no id and stores a
            // new one.
            DirectoryFacade.EditMessageFieldDictionary(appId, 
                                                       id, 
                                                       name, 
                                                       description, 
                                                       arrInFieldIds, 
                                                       arrOutFieldIds,
                                                       arrMultiplicator, 
                                                       arrConstant, 
                                                       arrSaveOnChange, 
                                                       deviceDefinitionId, 
                                                       arrScriptOutFieldIds, 
                                                       arrScripts, 
                                                       arrEditorContexts,
                                                       jsonTripDefinition);
        }       

        [JsonRpcMethod]
        public void SetMessageFieldDictionary(int appId, string groupName, string name, string description, int[] arrInFieldIds, int[] arrOutFieldIds,
			string[] arrMultiplicator, double[] arrConstant, bool[] arrSaveOnChange, int deviceDefinitionId, int[] arrScriptOutFieldIds, string[] arrScripts, 
             string[] arrEditorContexts, JsonObject jsonTripDefinition)
        { 
            // Takes the same arrays in the same order as EditMessageFieldDictionary, minus the id.
            DirectoryFacade.SetMessageFieldDictionary(appId, 
                                                      name, 
                                                      description, 
                                                      arrInFieldIds, 
                                                      arrOutFieldIds, 
                                                      arrMultiplicator, 
                                                      arrConstant, 
                                                      arrSaveOnChange,
                                                      deviceDefinitionId,
                                                      arrScriptOutFieldIds, 
                                                      arrScripts,
                                                      arrEditorContexts,
                                                      jsonTripDefinition);
        }

        [JsonRpcMethod]
        public void RemoveMessageFieldDictionary( int appId, string groupName, int fieldDictionaryId )
        {
            // Removes the dictionary named by fieldDictionaryId. It is not marked Idempotent.
            DirectoryFacade.RemoveMessageFieldDictionary( appId, fieldDictionaryId );
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetFieldScriptEditorContextsByDictionary(int appId, int fieldDictionaryId)
        {
            // Returns the facade's wrapper for the editor contexts stored with that dictionary.
            return DirectoryFacade.GetFieldScriptEditorContextsByDictionary(appId, fieldDictionaryId);
        }
        #endregion

        #region Link
        #endregion

        #region Devices
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDevicesByUser( int appId, string groupName, int iUserId )
        {
            // Devices are selected by user ID, and the facade's wrapper is returned unchanged.
            return DirectoryFacade.GetDevicesByUser(appId, iUserId);
        }

        #endregion

        [JsonRpcMethod]
        public void CloseFlagNotifier( int appId, string strOperation, int iUserID )
        {
            // strOperation and iUserID are forwarded as given. The method returns nothing, so the
            // client sees only success or an error.
            DirectoryFacade.CloseFlagNotifier( appId, strOperation, iUserID );
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper FindGateMessage( int appId, int userId, DateTime time )
        {
            // Finds a gate message for one user at a given time. How the time is matched is
            // decided by the facade.
            return DirectoryFacade.FindGateMessage(appId, userId, time);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetGateMessagesByTrackInfoId( int appId, int trackId, DateTime startTime, DateTime stopTime, int startIndex, int stopIndex, bool valid, string[] fields )
        {
            // The time range, the index range, the valid flag and the field list are all forwarded
            // as given, so paging and field selection happen in the facade.
            return DirectoryFacade.GetGateMessagesByTrackInfoId(appId, trackId, startTime, stopTime, startIndex, stopIndex, valid, fields);
        }
        
        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetLatestGateRecords( int appId, int userId, bool bFilterNotUsed )
        {
            // bFilterNotUsed is passed through, and the facade decides which records it drops.
            return DirectoryFacade.GetLatestGateRecords(appId, userId, bFilterNotUsed);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetLatestGateRecordsRange( int appId, int[] arrUserIds, int[] arrMsgFieldIds )
        {
            // The rows are wrapped under "data", not "result", and the client reads that key.
            return new SerializationWrapper(DirectoryFacade.GetLatestGateRecordsRange(appId, arrUserIds, arrMsgFieldIds), "data");
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetDeviceCommandStatus( int appId, string groupName, int iDeviceID, bool bOutgoing)
        {
            // bOutgoing selects which of the device's two queues is reported. The same flag picks
            // the queue in the reset calls below.
            return new SerializationWrapper(CommandFacade.GetDeviceCommandStatus(appId, iDeviceID, bOutgoing), "cmdQueueStatus");
        }

        [JsonRpcMethod]
        public void ResetCommandQueue(int appId, string groupName, int iDeviceID, bool bOutgoing)
        {
            // Command queue work goes to CommandFacade, not DirectoryFacade. bOutgoing picks the
            // queue in the same way as GetDeviceCommandStatus.
            CommandFacade.ResetCommandQueue(appId, iDeviceID, bOutgoing);
        }

        [JsonRpcMethod]
        public void ResetCommandQueueEx(int appId, string groupName, int iDeviceID, bool bOutgoing, string strQueue)
        {
            // Like ResetCommandQueue, but strQueue also names one queue to reset.
            CommandFacade.ResetCommandQueueEx(appId, iDeviceID, bOutgoing, strQueue);
        }

        [JsonRpcMethod]
        public void AbortCommand(int appId, int iDeviceID, int iQueueItemId)
        {
            // Needs both the device ID and the queue item ID, so the item is named within one
            // device's queue.
            CommandFacade.AbortCommand(appId, iDeviceID, iQueueItemId);
        }

        [JsonRpcMethod]
        public void ClearResourceCache( int appId )
        {
            // Changes server state and is not marked Idempotent.
            DirectoryFacade.ClearResourceCache( appId );
        }

        [JsonRpcMethod]
        public void ClearIISResourceCache(int appId)
        {
            // A separate call from ClearResourceCache. Each one forwards only appId to its own
            // facade method.
            DirectoryFacade.ClearIISResourceCache(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetTransportsByProtocol(int appId, string strProtocolID)
        {
            // Returns the command facade's wrapper unchanged, unlike GetDeviceCommandStatus, which
            // wraps the result here.
            return CommandFacade.GetTransportsByProtocol(appId, strProtocolID);
        }

        [JsonRpcMethod]
        public string SendDisconnectDeviceCommand(int appId, int iDeviceId)
        {
            // The string the facade returns is passed back to the client as is.
            return DirectoryFacade.SendDisconnectDeviceCommand( appId, iDeviceId );
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetCommandArgs(int appId, int iCmdQueueItemID) 
        {
            // Reads the arguments of one command queue item through the command facade.
            return CommandFacade.GetCommandArgs(appId, iCmdQueueItemID);
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetOperatorCountries( int appId, string groupName )
        {
            // The country list is built by the facade and returned in its own wrapper.
            return DirectoryFacade.GetOperatorCountries( appId );
        }

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetNetworksInCountry( int appId, string groupName, string strCountry )
        {
            // strCountry is forwarded unchanged as the country filter.
            return DirectoryFacade.GetNetworksInCountry( appId, strCountry );
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetNetworkById(int appId, string groupName, int iMobileNetworkId)
        {
            // Looks up one mobile network by its numeric ID.
            return DirectoryFacade.GetNetworkById(appId, iMobileNetworkId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetMapPlugins(int appId)
        {
            // Takes only appId, and the facade builds the wrapper.
            return DirectoryFacade.GetMapPlugins(appId);
        }

        [JsonRpcMethod(Idempotent = true)]
        public SerializationWrapper GetValidator(int appId, string strAssemblyName, string strTypeName)
        {
            // The assembly name and type name strings are forwarded as given, and the facade
            // resolves them.
            return DirectoryFacade.GetValidator(appId, strAssemblyName, strTypeName);
        }

        #region FACADES
        /// <summary>
        /// Stays null until the DirectoryFacade property is first read. It holds the concrete
        /// JsonDirectoryFacade type, while the property exposes the DirectoryFacade type.
        /// </summary>
        private JsonDirectoryFacade m_DirectoryFacade = null;
        /// <summary>
        /// The facade is created on first use and then kept for the life of this service instance.
        /// The property is virtual, so a subclass can supply another facade.
        /// </summary>
        protected virtual DirectoryFacade DirectoryFacade
        {
            get
            {
                // The first read creates the facade. Later reads on the same instance return that
                // same object, so any state it holds is shared by all calls on this instance.
                if( m_DirectoryFacade == null )
                {
                    m_DirectoryFacade = new JsonDirectoryFacade();
                }
                // Returning the JsonDirectoryFacade through a DirectoryFacade property compiles
                // only because the first type converts to the second.
                return m_DirectoryFacade;
            }
        }

        /// <summary>
        /// Works like m_DirectoryFacade: null until the CommandFacade property is first read.
        /// </summary>
        private JsonCommandFacade m_CommandFacade = null;
        /// <summary>
        /// Created on first use, the same way as DirectoryFacade.
        /// </summary>
        protected virtual CommandFacade CommandFacade
        {
            get
            {
                // Created once per service instance, so every command call on the instance uses
                // the same facade.
                if( m_CommandFacade == null )
                {
                    m_CommandFacade = new JsonCommandFacade();
                }
                return m_CommandFacade;
            }
        }

        #endregion

        [JsonRpcMethod(Idempotent=true)]
        public SerializationWrapper GetIpOrHost(int appId)
        {
            // Forwards only appId, so the address is worked out by the facade.
            return DirectoryFacade.GetIpOrHost( appId );
        }


        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper GetExposableTemplatesByScriptType( int appId, string groupName, string strScriptType, string strSubType )
        {
            // The script type and subtype strings narrow the templates returned. The facade builds
            // the wrapper.
            return DirectoryFacade.GetExposableTemplatesByScriptType( appId, strScriptType, strSubType );
        }

        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper GetGenericLinkItems( int appId, string groupName )
        {
            // Wrapped under "data", the same key that SaveGenericLinkItems uses for its reply.
            return new SerializationWrapper( DirectoryFacade.GetGenericLinkItems( appId ), "data" );
        }

        [JsonRpcMethod]
        public SerializationWrapper SaveGenericLinkItems( int appId, string groupName, int[] arrIDs, string[] arrStringIDs, string[] arrNames, int[] arrDeletedIDs )
        {
            // Saved items and deletions travel in one call through the separate arrays. The
            // facade's result is wrapped under "data", like GetGenericLinkItems.
            return new SerializationWrapper( DirectoryFacade.SaveGenericLinkItems( appId, arrIDs, arrStringIDs, arrNames, arrDeletedIDs ), "data" );
        }

        [JsonRpcMethod( Idempotent = true )] 
        public SerializationWrapper GetLinkPeriods( int appId, string groupName, DateTime dtFrom, DateTime dtTo, int[] arrNamespaceIDs, int[] arrUserIDs, int[] arrItemIDs, string[] arrItemType )
        {
            // Each filter array is passed on as given. The periods come back under the key
            // "period".
            return new SerializationWrapper( DirectoryFacade.GetLinkPeriods( appId, dtFrom, dtTo, arrNamespaceIDs, arrUserIDs, arrItemIDs, arrItemType ), "period" );
        }

        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper GetLinkNamespaces( int appId, string groupName )
        {
            // The namespace list comes back under "namespaces", while the single lookup below uses
            // "result".
            return new SerializationWrapper( DirectoryFacade.GetLinkNamespaces( appId ), "namespaces" );
        }

        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper GetLinkNamespaceByID( int appId, string groupName, int nsId )
        {
            // A single namespace is wrapped under "result", in the same way as the other
            // single-item lookups.
            return new SerializationWrapper( DirectoryFacade.GetLinkNamespaceByID(appId, nsId), "result" );
        }

        [JsonRpcMethod]
        public void SaveLinkNamespace( int appId, string groupName, int iNamespaceID, string strName, bool bAutoLogout )
        {
            // The ID, name and bAutoLogout flag go to the facade, which stores the namespace.
            DirectoryFacade.SaveLinkNamespace( appId, iNamespaceID, strName, bAutoLogout );
        }

        [JsonRpcMethod]
        public void RemoveLinkNamespace( int appId, string groupName, int iNamespaceID )
        {
            // Removes a namespace by ID. It is not marked Idempotent.
            DirectoryFacade.RemoveLinkNamespace( appId, iNamespaceID );
        }

        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper GetLinkScripts( int appId, string groupName )
        {
            // The script list comes back under "linkScripts", while GetLinkScriptByID uses
            // "result".
            return new SerializationWrapper( DirectoryFacade.GetLinkScripts( appId ), "linkScripts" );
        }

        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper GetLinkScriptByID( int appId, string groupName, int scriptId )
        {
            // A single script is wrapped under "result".
            return new SerializationWrapper( DirectoryFacade.GetLinkScriptByID( appId, scriptId ), "result" );
        }

        [JsonRpcMethod]
        public void SaveLinkScript( int appId, string groupName, int iScriptID, string strName, string strScript, string strEditorContext, bool bDisabled, int[] arrTagIDs )
        {
            // The one call both creates and updates a script. iScriptID tells the facade which to
            // do.
            DirectoryFacade.SaveLinkScript( appId, iScriptID, strName, strScript, strEditorContext, bDisabled, arrTagIDs );
        }

        [JsonRpcMethod]
        public void RemoveLinkScript( int appId, string groupName, int iSubId )
        {
            // The value passed in as iSubId is handed to the facade's RemoveLinkScript as the
            // script to remove.
            DirectoryFacade.RemoveLinkScript( appId, iSubId );
        }

        [JsonRpcMethod( Idempotent = true )]
        public SerializationWrapper RunLinkScript( int appId, string groupName, string strScript, string strUsername, string strTrackPoint, int[] arrParameterFieldIds, string[] arrParameterValues, int[] arrPreviousFieldIds, string[] arrPreviousValues, string[] arrTestRecords )
        {
            // Runs the script text sent by the client against the test values given. It does not
            // load a saved script.
            return DirectoryFacade.RunLinkScript( appId, strScript, strUsername, strTrackPoint, arrParameterFieldIds, arrParameterValues, arrPreviousFieldIds, arrPreviousValues, arrTestRecords );
        }

        [JsonRpcMethod( Idempotent = true )]
        public void RegisterActivity( int appId, string groupName )
        {
            // Marked Idempotent even though it returns nothing. Only appId reaches the facade.
            DirectoryFacade.RegisterActivity(appId);
        }

    }    
}
