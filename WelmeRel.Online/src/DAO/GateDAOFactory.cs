using System;
using System.Threading;
using Privitix.DAO;
using Privitix.Threading;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Net.DAO;
using WelmeRel.Online.Directory.Service.DAO;
using WelmeRel.Online.Directory.Sms.DAO;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Message;
using WelmeRel.Online.Directory.Buddy.DAO;
using WelmeRel.Online.Directory.Vehicle.DAO;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Command.Template;
using WelmeRel.Online.Command.Template.DAO;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.Directory.WebService.DAO;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Command;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification.DAO;
using WelmeRel.Online.Notification.Sms.DAO;
using WelmeRel.Online.Notification.Email.DAO;
using WelmeRel.Online.Notification.Flag.DAO;
using WelmeRel.Online.Notification.Script.DAO;
using WelmeRel.Online.Notification.Script;
using WelmeRel.Online.Notification.UserAttribute.DAO;
using WelmeRel.Online.Notification.UserAttribute;
using WelmeRel.Online.Notification.Sms;
using WelmeRel.Online.Notification.Email;
using WelmeRel.Online.Notification.Flag;
using WelmeRel.Online.Scripting.DAO;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.Geofence.DAO;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.DriverID.DAO;
using WelmeRel.Online.UnknownDevice.DAO;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.Link.DAO;

namespace WelmeRel.Online.DAO
{
    /// <summary>
    /// Base for the database-specific factories. Each Get...DAO accessor is implemented by the
    /// MySQL or SQL Server subclass, and callers reach that subclass only through GetDAOFactory.
    /// </summary>
    public abstract class GateDAOFactory : DAOFactory
    {
        /// <summary>
        /// Shared by all instances of the class; it is not used in the code of this class.
        /// </summary>
        static private NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        #region Get DAO Objects

        public abstract ProviderBagReaderDAO GetProviderBagReaderDAO();
        public abstract ProviderBagWriterDAO GetProviderBagWriterDAO();

        public abstract ServicePluginReaderDAO GetServicePluginReaderDAO();
        public abstract ServicePluginDAO GetServicePluginDAO();

        public abstract GateCmdBagReaderDAO GetGateCmdBagReaderDAO();

        public abstract TemplateCmdReaderDAO GetTemplateCmdReaderDAO();
        public abstract TemplateCmdWriterDAO GetTemplateCmdWriterDAO();

        public abstract StringCompareExpressionDAO GetStringCompareExpressionDAO();

        public abstract EventExpressionStateWriterDAO GetEventExpressionStateWriterDAO();

        /// <summary>
        /// Gets FatFreak post processor dao object.
        /// </summary>
        public abstract FatFreakPostProcessorDAOSQL GetFatFreakPostProcessorDAO();

        /// <summary>
        /// Gets outgoing web service list dao object.
        /// </summary>
        public abstract OutgoingWebServiceListDAOSQL GetOutgoingWebServiceListDAO();

        /// <summary>
        /// Gets outgoing web service dao object.
        /// </summary>
        public abstract OutgoingWebServiceDAOSQL GetOutgoingWebServiceDAO();

        public abstract CmdArgDAOSQL GetCmdArgDAO();

        /// <summary>
        /// Gets gate command queueItem dao object.
        /// </summary>
        public abstract CmdQueueItemDAO GetCmdQueueItemDAO();
        /// <summary>
        /// Gets gate command queue dao object.
        /// </summary>
        public abstract CmdQueueDAOSQL GetCmdQueueDAO();
        public abstract SmsProxyQueueDAOSQL GetSmsProxyQueueDAO();
        public abstract CmdQueueItemReaderDAO GetCmdQueueItemReaderDAO();

        /// <summary>
        /// Gets TrackPostProcessorLogReader db access object.
        /// </summary>
        public abstract TrackPostProcessorLogReaderDAO GetTrackPostProcessorLogReaderDAO();


        /// <summary>
        /// Returns TrackInfoModWriterDAO.
        /// </summary>
        public abstract TrackInfoModWriterDAOSQL GetTrackInfoModWriterDAO();

        /// <summary>
        /// Returns the writer of post-processed points of the old track storage (track_data_mod).
        /// </summary>
        public abstract ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO();

        /// <summary>
        /// This class is data access object for the DeviceSearch class.
        /// </summary>
        public abstract DeviceSearchDAOSQL GetDeviceSearchDAO();

        /// <summary>
        /// This class is data acess object for the Device class.
        /// </summary>
        public abstract DeviceDAOSQL GetDeviceDAO();

        /// <summary>
        /// This class is data access object for the Protocol class.
        /// </summary>
        public abstract ProtocolDAOSQL GetProtocolDAO();

        /// <summary>
        /// This class is data access object for the ProtocolVersion class.
        /// </summary>
        public abstract ProtocolVersionDAOSQL GetProtocolVersionDAO();

        /// <summary>
        /// This class is data access object for the VehicleGroup class.
        /// </summary>
        public abstract VehicleGroupDAOSQL GetVehicleGroupDAO();

        /// <summary>
        /// This class is data access object for the VehicleGroupCollection class.
        /// </summary>
        public abstract VehicleGroupCollectionDAOSQL GetVehicleGroupCollectionDAO();

        /// <summary>
        /// This class is data access object for the GateUser class.
        /// </summary>
        public abstract GateUserDAOSQL GetGateUserDAO();

        /// <summary>
        /// This class is data access object for the BuddyGroup class.
        /// </summary>
        public abstract BuddyGroupDAOSQL GetBuddyGroupDAO();

        /// <summary>
        /// This class is data access object for the BuddyGroupCollection class.
        /// </summary>
        public abstract BuddyGroupCollectionDAOSQL GetBuddyGroupCollectionDAO();

        public abstract GateUserCollectionDAOSQL GetGateUserCollectionDAO();

        /// <summary>
        /// This class is data access object for the GateUserSearch class.
        /// </summary>
        public abstract GateUserSearchDAOSQL GetGateUserSearchDAO();

        public abstract GroupSearchDAOSQL GetGroupSearchDAO();

        /// <summary>
        /// Returns data access object for the RecorderRuleReader class.
        /// </summary>
        public abstract RecorderRuleReaderDAOSQL GetRecorderRuleReaderDAO(int iChainId);

        /// <summary>
        /// Returns data access object for the RecorderRule class.
        /// </summary>
        public abstract RecorderRuleDAOSQL GetRecorderRuleDAO();

        /// <summary>
        /// Returns data access object for the application rule object.
        /// </summary>
        public abstract ApplicationRuleDAOSQL GetApplicationRuleDAO();

        /// <summary>
        /// Return data access object for application rule reader object
        /// </summary>
        public abstract ApplicationRuleReaderDAOSQL GetApplicationRuleReaderDAO(int iChainId);

        /// <summary>
        /// Returns data access object to GateMessageWriter
        /// </summary>
        public abstract GateMessageWriterDAOSQL GetGateMessageWriterDAO();

        public abstract RuleChainDAOSQL GetRuleChainDAO();

        public abstract DeviceDefinitionDAOSQL GetDeviceDefinitionDAO();

        public abstract DeviceDefinitionReaderDAOSQL GetDeviceDefinitionReaderDAO();

        public abstract DeviceDefinitionMapperReaderDAOSQL GetDeviceDefinitionMapperReaderDAO();

        public abstract GateCmdReaderDAOSQL GetGateCmdReaderDAO();
        public abstract GateCmdDAOSQL GetGateCmdDAO();

        public abstract GateMessageRecordLatestWriterDAO GetGateMessageRecordLatestWriterDAO();

        public abstract ListenerDAOSQL GetListenerDAO();
        public abstract ListenerReaderDAOSQL GetListenerReaderDAO();
        public abstract ListenerConnTestDAOSQL GetListenerConnTestDAO();

        public abstract DeviceDefinitionMapperDAO GetDeviceDefinitionMapperDAO();

        public abstract GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO();

        /// <summary>
        /// Gets Gate Post Processor Reader.
        /// </summary>
        public abstract GatePostProcessorReaderDAOSQL GetGatePostProcessorReaderDAO();

        public abstract GatePostProcessorDAOSQL GetGatePostProcessorDAO();

        /// <summary>
        /// Gets TrackGateDataReader db access object.
        /// </summary>
        public abstract TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO();

        /// <summary>
        /// Gets TrackPostProcessorLogDAO db access object.
        /// </summary>
        /// <remarks>Internal</remarks>
        internal abstract TrackPostProcessorLogDAOSQL GetTrackPostProcessorLogDAO(int iPostProcId);

        public abstract ApplicationDefinitionWriterDAOSQL GetApplicationDefinitionWriterDAO();

        public abstract ApplicationDefinitionReaderDAOSQL GetApplicationDefinitionReaderDAO();

        /// <summary>
        /// Gets SMS Proxy DAO Object.
        /// </summary>
        public abstract SmsProxyDAOSQL GetSmsProxyDAO();

        public abstract DeviceReaderDAOSQL GetDeviceReaderDAO();
        public abstract DeviceDefinitionMapperCollectionDAOSQL GetDeviceDefinitionMapperCollectionDAO();
        public abstract ProtocolReaderDAOSQL GetProtocolReaderDAO();
        
        public abstract MobileNetworkReaderDAOSQL GetMobileNetworkReaderDAO();

        public abstract CmdQueueCleanupDAO GetCmdQueueCleanupDAO();

        public abstract GateEventWriterDAOSQL GetGateEventWriterDAO();
        public abstract GateEventReaderDAOSQL GetGateEventReaderDAO();

        public abstract EventExpressionEvaluatorReaderDAOSQL GetEventExpressionEvaluatorReaderDAO();

        public abstract AnalogMessageExpressionDAOSQL GetAnalogMessageFieldExpressionDAO();

        public abstract ScriptExpressionDAOSQL GetScriptExpressionDAO();

        public abstract DigitalMessageExpressionDAOSQL GetDigitalMessageFieldExpressionDAO();

        public abstract DerivateMessageExpressionDAOSQL GetDerivateMessageFieldExpressionDAO();

        public abstract EventExpressionEvaluatorWriterDAOSQL GetEventExpressionEvaluatorWriterDAO();

        public abstract GeofenceEventExpressionDAOSQL GetGeofenceEventExpressionDAO();
        public abstract IntegrityEventExpressionDAOSQL GetIntegrityEventExpressionDAO();

        public abstract DayOfWeekPeriodEvaluatorConditionDAOSQL GetDayOfWeekPeriodEvaluatorConditionDAO();
        public abstract EventDurationEvaluatorConditionDAOSQL GetEventDurationEvaluatorConditionDAO();

        public abstract EventWriterDAOSQL GetEventWriterDAO();
        public abstract EventReaderDAOSQL GetEventReaderDAO();

        /// <summary>
        /// Return data access object for ScriptEditorContextManager class
        /// </summary>
        public abstract ScriptEditorContextManagerDAOSQL GetScriptEditorContextManagerDAO();

        // Notifier DAO methods

        public abstract CommandNotifierDAOSQL GetCommandNotifierDAO();

        public abstract EmailNotifierDAOSQL GetEmailNotifierDAO();
        public abstract EmailSelfNotifierDAOSQL GetEmailSelfNotifierDAO();

        public abstract SmsNotifierDAOSQL GetSmsNotifierDAO();
        public abstract SmsSelfNotifierDAOSQL GetSmsSelfNotifierDAO();

        public abstract UserAttributeNotifierDAOSQL GetUserAttributeNotifierDAO();
        public abstract UserAttributeNotifierReaderDAOSQL GetUserAttributeNotifierReaderDAO();

        public abstract MessageTemplateReaderDAOSQL GetMessageTemplateReaderDAO();

        public abstract FlagNotifierDAOSQL GetFlagNotifierDAO();

        public abstract ScriptNotifierDAOSQL GetScriptNotifierDAO();

        // Reporting DAO methods

        public abstract Reporting.DAO.ReportViewerDAOSQL GetReportViewerDAO();
        public abstract Reporting.DAO.ReportViewerInstanceReaderDAOSQL GetReportViewerTypeInstanceReaderDAO();

        public abstract Reporting.DAO.StoredReportDAOSQL GetStoredReportDAO();
        public abstract Reporting.DAO.StoredReportReaderDAOSQL GetStoredReportReaderDAO();

        /// <summary>
        /// Returns data access object for GeofenceTagWriter class.
        /// </summary>
        public abstract GeofenceTagWriterDAOSQL GetGeofenceTagWriterDAO();

        /// <summary>
        /// Returns data access object for GeofenceTagReader class.
        /// </summary>
        public abstract GeofenceTagReaderDAOSQL GetGeofenceTagReaderDAO();

        /// <summary>
        /// Returns data access object for ViewWriter class.
        /// </summary>
        public abstract ViewWriterDAOSQL GetViewWriterDAO();

        /// <summary>
        /// Returns data access object for ViewReader class.
        /// </summary>
        public abstract ViewReaderDAOSQL GetViewReaderDAO();

        public abstract GateUserReaderDAOSQL GetGateUserReaderDAO();

        /// <summary>
        /// Internal to this assembly, like the other internal accessors in this class.
        /// </summary>
        internal abstract DriverIDStatusReaderDAO GetDriverIDStatusReaderDAO();

        public abstract CircularGeofenceDAOSQL GetCircularGeofenceWriterDAO();
        public abstract PolygonGeofenceDAOSQL GetPolygonGeofenceWriterDAO();
        public abstract RouteGeofenceDAOSQL GetRouteGeofenceWriterDAO();

        /// <summary>
        /// Retrieves the data access object for the GeofenceCollection class
        /// </summary>
        public abstract GeofenceCollectionDAOSQL GetGeofenceCollectionDAO();

        /// <summary>
        /// Retrieves the data access object for the FailedLogin class
        /// </summary>
        public abstract FailedLoginDAOSQL GetFailedLoginDAO();
        
        /// <summary>
        /// Bound to both an accumulator id and a user id at creation, so a writer serves one
        /// accumulator for one user.
        /// </summary>
        public abstract AccumulatorDataWriterDAOSQL GetAccumulatorDataWriterDAO(int iAccumulatorID, int iUserID);
        public abstract LinkRecordWriterDAOSQL GetLinkRecordWriterDAO();
        public abstract LinkNamespaceWriterDAOSQL GetLinkNamespaceWriterDAO();

        /// <summary>
        /// The 1-Wire reader and writer are internal accessors, so they can be reached only from
        /// code in this assembly.
        /// </summary>
        internal abstract OneWireReaderDAOSQL GetOneWireReaderDAO();
        internal abstract OneWireWriterDAOSQL GetOneWireWriterDAO();

        /// <summary>
        /// Holds the single factory shared by the whole process. It stays null until GetDAOFactory
        /// first succeeds.
        /// </summary>
        private static GateDAOFactory m_gateDaoFactory = null;

        #endregion


        public static GateDAOFactory GetDAOFactory()
        {
            // Double-checked creation: this unlocked test keeps the common path lock-free once the
            // factory exists, and the second test under the lock stops two threads that both saw
            // null from each building a factory. The field is not volatile, so a thread may still
            // see null here and fall through to the locked check, which is why that check is
            // needed.
            if (m_gateDaoFactory == null)
            {
                // The lock is held on the GateDAOFactory type object, so any other code that locks
                // on the same type waits here as well. Disposing lk at the end of the using block
                // releases the lock even if a constructor throws.
                using (TimedLock lk = TimedLock.Lock(typeof(GateDAOFactory), "GateDAOFactory"))
                {
                    if (m_gateDaoFactory == null)
                    {
                        // Only the exact strings "MySQL" and "MSSQL" are recognised, compared
                        // case-sensitively. Any other value, or a null DatabaseType, creates
                        // nothing, leaves the field null and makes this method return null; every
                        // later call then takes the lock again and repeats the same test.
                        if (DatabaseType == "MySQL")
                        {
                            // The instance is assigned only after its constructor has finished; if
                            // the constructor throws, the field stays null and the next call tries
                            // again.
                            m_gateDaoFactory = new GateMySQLDAOFactory();
                        }
                        else if (DatabaseType == "MSSQL")
                        {
                            m_gateDaoFactory = new GateMSSQLDAOFactory();
                        }                     
                    }
                }
            }

            // Once set, this same instance is returned for the life of the process. Changing
            // DatabaseType afterwards has no effect on it, and callers share it across threads.
            return m_gateDaoFactory;
        }
    }
}
