/*
 * Gives callers SQL-backed data-access objects: each method overrides one factory method of
 * GateDAOFactory and returns a newly constructed concrete object, in most cases a class whose name
 * ends in MSSQL and that derives from or implements the declared return type. Callers hold a
 * GateDAOFactory reference, and virtual dispatch routes each request here. The class keeps no
 * fields and no cache, so calls need no order, never share an instance, and each caller owns what
 * it gets back. Four methods take identifiers and pass them unchanged to the constructor, and the
 * rest construct with no arguments.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Directory.Buddy.DAO;
using WelmeRel.Online.Net.DAO;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Command.DAO;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Directory.Sms.DAO;
using WelmeRel.Online.Scripting.DAO;
using WelmeRel.Online.Geofence.DAO;
using WelmeRel.Online.Notification.DAO;
using WelmeRel.Online.PostProcessing.DAO;
using WelmeRel.Online.Notification.Email.DAO;
using WelmeRel.Online.Notification.Sms.DAO;
using WelmeRel.Online.Notification.UserAttribute.DAO;
using WelmeRel.Online.Command.Template.DAO;
using WelmeRel.Online.Notification.Flag.DAO;
using WelmeRel.Online.Notification.Script.DAO;
using WelmeRel.Online.Directory.Service.DAO;
using WelmeRel.Online.DriverID.DAO;
using WelmeRel.Online.Accumulator.DAO;
using WelmeRel.Online.Link.DAO;
using WelmeRel.Online.UnknownDevice.DAO;
using WelmeRel.Online.Directory.WebService.DAO;

namespace WelmeRel.Online.DAO
{
    /// <summary>
    /// Only method overrides are declared here, with no fields or constructor, so one instance of
    /// this factory can serve any number of callers. Adding a data-access type means adding its
    /// factory method on GateDAOFactory first, because each member here uses override, which needs
    /// a matching virtual or abstract member in the base.
    /// </summary>
    public class GateMSSQLDAOFactory : GateDAOFactory
    {
        #region

        /// <summary>
        /// Returns a new GateUserDAOMSSQL as a GateUserDAOSQL, so callers see only the base type's
        /// members. Two calls give two separate objects.
        /// </summary>
        public override GateUserDAOSQL GetGateUserDAO()
        {
            return new GateUserDAOMSSQL();
        }
        public override BuddyGroupDAOSQL GetBuddyGroupDAO()
        {
            return new BuddyGroupDAOMSSQL();
        }
        public override BuddyGroupCollectionDAOSQL GetBuddyGroupCollectionDAO()
        {
            return new BuddyGroupCollectionDAOMSSQL();
        }
        public override GateUserCollectionDAOSQL GetGateUserCollectionDAO()
        {
            return new GateUserCollectionDAOMSSQL();
        }
        /// <summary>
        /// The vehicle group types are written with their full namespace because the using list at
        /// the top does not import the Vehicle DAO namespace.
        /// </summary>
        public override WelmeRel.Online.Directory.Vehicle.DAO.VehicleGroupDAOSQL GetVehicleGroupDAO()
        {
            return new WelmeRel.Online.Directory.Vehicle.DAO.VehicleGroupDAOMSSQL();
        }
        public override WelmeRel.Online.Directory.Vehicle.DAO.VehicleGroupCollectionDAOSQL GetVehicleGroupCollectionDAO()
        {
            return new WelmeRel.Online.Directory.Vehicle.DAO.VehicleGroupCollectionDAOMSSQL();
        }

        /// <summary>
        /// Search objects for users and groups are built the same way as the others, with no
        /// arguments and no shared state between calls.
        /// </summary>
        public override GateUserSearchDAOSQL GetGateUserSearchDAO()
        {
            return new GateUserSearchDAOMSSQL();
        }

        public override GroupSearchDAOSQL GetGroupSearchDAO()
        {
            return new GroupSearchDAOMSSQL();
        }

        public override DeviceDAOSQL GetDeviceDAO()
        {
            return new DeviceDAOMSSQL();
        }
        public override ProtocolDAOSQL GetProtocolDAO()
        {
            return new ProtocolDAOMSSQL();
        }
        public override ProtocolVersionDAOSQL GetProtocolVersionDAO()
        {
            return new ProtocolVersionDAOMSSQL();
        }
        public override DeviceSearchDAOSQL GetDeviceSearchDAO()
        {
            return new DeviceSearchDAOMSSQL();
        }
        /// <summary>
        /// The chain id goes straight into the reader's constructor, so each reader is tied to one
        /// rule chain for its lifetime. To read another chain, ask for another reader. The factory
        /// does not check the value.
        /// </summary>
        public override RecorderRuleReaderDAOSQL GetRecorderRuleReaderDAO(int iChainId)
        {
            return new RecorderRuleReaderDAOMSSQL(iChainId);
        }
        public override RecorderRuleDAOSQL GetRecorderRuleDAO()
        {
            return new RecorderRuleDAOMSSQL();
        }
        public override ApplicationRuleDAOSQL GetApplicationRuleDAO()
        {
            return new ApplicationRuleDAOMSSQL();
        }
        public override GateMessageWriterDAOSQL GetGateMessageWriterDAO()
        {
            return new GateMessageWriterDAOMSSQL();
        }
        public override RuleChainDAOSQL GetRuleChainDAO()
        {
            return new RuleChainDAOMSSQL();
        }
        public override DeviceDefinitionDAOSQL GetDeviceDefinitionDAO()
        {
            return new DeviceDefinitionDAOMSSQL();
        }
        public override DeviceDefinitionReaderDAOSQL GetDeviceDefinitionReaderDAO()
        {
            return new DeviceDefinitionReaderDAOMSSQL();
        }
        public override DeviceDefinitionMapperReaderDAOSQL GetDeviceDefinitionMapperReaderDAO()
        {
            return new DeviceDefinitionMapperReaderDAOMSSQL();
        }
        /// <summary>
        /// The declared return type here has no SQL suffix, but the object built still uses the
        /// MSSQL-named class, so the base type is the only contract callers rely on.
        /// </summary>
        public override GateMessageRecordLatestWriterDAO GetGateMessageRecordLatestWriterDAO()
        {
            return new GateMessageRecordLatestWriterDAOMSSQL();
        }


        public override GateCmdReaderDAOSQL GetGateCmdReaderDAO()
        {
            return new GateCmdReaderDAOMSSQL();
        }
        public override GateCmdDAOSQL GetGateCmdDAO()
        {
            return new GateCmdDAOMSSQL();
        }
        /// <summary>
        /// Works like the recorder rule reader above: iChainId passes unchanged into the
        /// constructor, which fixes the chain that this reader uses.
        /// </summary>
        public override ApplicationRuleReaderDAOSQL GetApplicationRuleReaderDAO(int iChainId)
        {
            return new ApplicationRuleReaderDAOMSSQL(iChainId);
        }
        public override GateEventWriterDAOSQL GetGateEventWriterDAO()
        {
            return new GateEventWriterDAOMSSQL();
        }
        public override ListenerDAOSQL GetListenerDAO()
        {
            return new ListenerDAOMSSQL();
        }
        public override ListenerReaderDAOSQL GetListenerReaderDAO()
        {
            return new ListenerReaderDAOMSSQL();
        }
        public override ListenerConnTestDAOSQL GetListenerConnTestDAO()
        {
            return new ListenerConnTestDAOMSSQL();
        }
        /// <summary>
        /// Builds the same type that the signature declares rather than a subclass, so this factory
        /// and any other that returns the base type directly would give the same class.
        /// </summary>
        public override DeviceDefinitionMapperDAO GetDeviceDefinitionMapperDAO()
        {
            return new DeviceDefinitionMapperDAO();
        }
        public override GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO()
        {
            return new GateMessageReaderDAOMSSQL();
        }
        public override GatePostProcessorReaderDAOSQL GetGatePostProcessorReaderDAO()
        {
            return new GatePostProcessorReaderDAOMSSQL();
        }
        public override GatePostProcessorDAOSQL GetGatePostProcessorDAO()
        {
            return new GatePostProcessorDAOMSSQL();
        }
        public override TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO()
        {
            return new TrackGateDataReaderDAOMSSQL();
        }
        /// <summary>
        /// Internal, so only code in the same assembly can call it. The post-processor id goes into
        /// the constructor and fixes which log this object writes.
        /// </summary>
        internal override TrackPostProcessorLogDAOSQL GetTrackPostProcessorLogDAO(int iPostProcId)
        {
            return new TrackPostProcessorLogDAOMSSQL(iPostProcId);
        }
        public override TrackInfoModWriterDAOSQL GetTrackInfoModWriterDAO()
        {
            return new TrackInfoModWriterDAOMSSQL();
        }
        /// <summary>
        /// The declared return type is an interface, and TrackDataModDAOMSSQL is the class returned
        /// to satisfy it. Callers should rely only on the interface's members.
        /// </summary>
        public override ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO()
        {
            return new TrackDataModDAOMSSQL();
        }

        public override TrackPostProcessorLogReaderDAO GetTrackPostProcessorLogReaderDAO()
        {
            return new TrackPostProcessorLogReaderDAOMSSQL();
        }
        public override ApplicationDefinitionWriterDAOSQL GetApplicationDefinitionWriterDAO()
        {
            return new ApplicationDefinitionWriterDAOMSSQL();
        }

        public override ApplicationDefinitionReaderDAOSQL GetApplicationDefinitionReaderDAO()
        {
            return new ApplicationDefinitionReaderDAOMSSQL();
        }
        public override SmsProxyDAOSQL GetSmsProxyDAO()
        {
            return new SmsProxyDAOMSSQL();
        }

        public override SmsProxyQueueDAOSQL GetSmsProxyQueueDAO()
        {
            return new SmsProxyQueueDAOMSSQL();
        }

        public override DeviceReaderDAOSQL GetDeviceReaderDAO()
        {
            return new DeviceReaderDAOMSSQL();
        }

        public override ProtocolReaderDAOSQL GetProtocolReaderDAO()
        {
            return new ProtocolReaderDAOMSSQL();
        }

        public override MobileNetworkReaderDAOSQL GetMobileNetworkReaderDAO()
        {
            return new MobileNetworkReaderDAOMSSQL();
        }

        public override DeviceDefinitionMapperCollectionDAOSQL GetDeviceDefinitionMapperCollectionDAO()
        {
            return new DeviceDefinitionMapperCollectionDAOMSSQL();
        }

        /// <summary>
        /// The command queue item object is returned through CmdQueueItemDAO, whose name has no SQL
        /// suffix, while the queue object just below is built from its declared type.
        /// </summary>
        public override CmdQueueItemDAO GetCmdQueueItemDAO()
        {
            return new CmdQueueItemDAOMSSQL();
        }

        /// <summary>
        /// Constructs CmdQueueDAOSQL itself, the same type as the declared return, with no MSSQL
        /// subclass in between.
        /// </summary>
        public override CmdQueueDAOSQL GetCmdQueueDAO()
        {
            return new CmdQueueDAOSQL();
        }

        public override CmdQueueItemReaderDAO GetCmdQueueItemReaderDAO()
        {
            return new CmdQueueItemReaderDAOMSSQL();
        }

        /// <summary>
        /// Command arguments and the two outgoing web service objects below are also built directly
        /// from their declared SQL-named types.
        /// </summary>
        public override CmdArgDAOSQL GetCmdArgDAO()
        {
            return new CmdArgDAOSQL();
        }

        public override OutgoingWebServiceListDAOSQL GetOutgoingWebServiceListDAO()
        {
            return new OutgoingWebServiceListDAOSQL();
        }
        public override OutgoingWebServiceDAOSQL GetOutgoingWebServiceDAO()
        {
            return new OutgoingWebServiceDAOSQL();
        }

        #region Queue Cleanup Object

        /// <summary>
        /// Queue cleanup gets its own object, built fresh on each call like the others. The caller
        /// decides when it runs.
        /// </summary>
        public override CmdQueueCleanupDAO GetCmdQueueCleanupDAO()
        {
            return new CmdQueueCleanupDAOMSSQL();
        }

        #endregion

        #region Event Engine Objects

        /// <summary>
        /// These event engine members return readers and writers for events, for expression
        /// evaluators, and for each kind of expression. Each call gives an independent instance.
        /// </summary>
        public override GateEventReaderDAOSQL GetGateEventReaderDAO()
        {
            return new GateEventReaderDAOMSSQL();
        }

        /// <summary>
        /// The concrete class name here ends in ReaderMSSQL, without DAO, but it is still assigned
        /// to EventExpressionEvaluatorReaderDAOSQL, so it must derive from that type.
        /// </summary>
        public override EventExpressionEvaluatorReaderDAOSQL GetEventExpressionEvaluatorReaderDAO()
        {
            return new EventExpressionEvaluatorReaderMSSQL();
        }

        /// <summary>
        /// The method name says AnalogMessageField, while the types say AnalogMessageExpression.
        /// The digital and derivative methods below follow the same naming.
        /// </summary>
        public override AnalogMessageExpressionDAOSQL GetAnalogMessageFieldExpressionDAO()
        {
            return new AnalogMessageExpressionDAOMSSQL();
        }
        public override ScriptExpressionDAOSQL GetScriptExpressionDAO()
        {
            return new ScriptExpressionDAOMSSQL();
        }

        public override DigitalMessageExpressionDAOSQL GetDigitalMessageFieldExpressionDAO()
        {
            return new DigitalMessageExpressionDAOMSSQL();
        }

        public override DerivateMessageExpressionDAOSQL GetDerivateMessageFieldExpressionDAO()
        {
            return new DerivateMessageExpressionDAOMSSQL();
        }

        public override EventExpressionEvaluatorWriterDAOSQL GetEventExpressionEvaluatorWriterDAO()
        {
            return new EventExpressionEvaluatorWriterDAOMSSQL();
        }

        public override GeofenceEventExpressionDAOSQL GetGeofenceEventExpressionDAO()
        {
            return new GeofenceEventExpressionDAOMSSQL();
        }

        public override IntegrityEventExpressionDAOSQL GetIntegrityEventExpressionDAO()
        {
            return new IntegrityEventExpressionDAOMSSQL();
        }

        /// <summary>
        /// Builds the declared type itself, EventExpressionStateWriterDAO, with no MSSQL-named
        /// class in between.
        /// </summary>
        public override EventExpressionStateWriterDAO GetEventExpressionStateWriterDAO()
        {
            return new EventExpressionStateWriterDAO();
        }

        public override DayOfWeekPeriodEvaluatorConditionDAOSQL GetDayOfWeekPeriodEvaluatorConditionDAO()
        {
            return new DayOfWeekPeriodEvaluatorConditionDAOMSSQL();
        }

        public override EventDurationEvaluatorConditionDAOSQL GetEventDurationEvaluatorConditionDAO()
        {
            return new EventDurationEvaluatorConditionDAOMSSQL();
        }

        public override EventWriterDAOSQL GetEventWriterDAO()
        {
            return new EventWriterDAOMSSQL();
        }

        /// <summary>
        /// The event reader is built from its declared SQL-named type, while the event writer just
        /// above uses its MSSQL subclass.
        /// </summary>
        public override EventReaderDAOSQL GetEventReaderDAO()
        {
            return new EventReaderDAOSQL();
        }

        #endregion

        public override ScriptEditorContextManagerDAOSQL GetScriptEditorContextManagerDAO()
        {
            return new ScriptEditorContextManagerDAOMSSQL();
        }

        public override GeofenceTagWriterDAOSQL GetGeofenceTagWriterDAO()
        {
            return new GeofenceTagWriterDAOMSSQL();
        }

        public override GeofenceTagReaderDAOSQL GetGeofenceTagReaderDAO()
        {
            return new GeofenceTagReaderDAOMSSQL();
        }

        public override ViewWriterDAOSQL GetViewWriterDAO()
        {
            return new ViewWriterDAOMSSQL();
        }

        public override ViewReaderDAOSQL GetViewReaderDAO()
        {
            return new ViewReaderDAOMSSQL();
        }

        public override GateUserReaderDAOSQL GetGateUserReaderDAO()
        {
            return new GateUserReaderDAOMSSQL();
        }

        /// <summary>
        /// Internal like the post-processor log and one-wire methods, so only callers in the same
        /// assembly can reach it through this factory.
        /// </summary>
        internal override DriverIDStatusReaderDAO GetDriverIDStatusReaderDAO()
        {
            return new DriverIDStatusReaderDAOMSSQL();
        }

        #region Geofence Objects

        /// <summary>
        /// Circular, polygon and route geofences each have their own writer, which lets callers
        /// pick the object by shape. The collection object below handles groups of geofences.
        /// </summary>
        public override CircularGeofenceDAOSQL GetCircularGeofenceWriterDAO()
        {
            return new CircularGeofenceDAOMSSQL();
        }

        public override PolygonGeofenceDAOSQL GetPolygonGeofenceWriterDAO()
        {
            return new PolygonGeofenceDAOMSSQL();
        }

        public override RouteGeofenceDAOSQL GetRouteGeofenceWriterDAO()
        {
            return new RouteGeofenceDAOMSSQL();
        }

        public override GeofenceCollectionDAOSQL GetGeofenceCollectionDAO()
        {
            return new GeofenceCollectionDAOMSSQL();
        }

        #endregion

        #region Notification Objects

        /// <summary>
        /// Each notifier method returns its own object. Email and SMS each have a general form and
        /// a self form, built separately.
        /// </summary>
        public override CommandNotifierDAOSQL GetCommandNotifierDAO()
        {
            return new CommandNotifierDAOMSSQL();
        }

        public override EmailNotifierDAOSQL GetEmailNotifierDAO()
        {
            return new EmailNotifierDAOMSSQL();
        }

        public override EmailSelfNotifierDAOSQL GetEmailSelfNotifierDAO()
        {
            return new EmailSelfNotifierDAOMSSQL();
        }

        public override SmsNotifierDAOSQL GetSmsNotifierDAO()
        {
            return new SmsNotifierDAOMSSQL();
        }

        public override SmsSelfNotifierDAOSQL GetSmsSelfNotifierDAO()
        {
            return new SmsSelfNotifierDAOMSSQL();
        }

        public override UserAttributeNotifierDAOSQL GetUserAttributeNotifierDAO()
        {
            return new UserAttributeNotifierDAOMSSQL();
        }
        
        public override UserAttributeNotifierReaderDAOSQL GetUserAttributeNotifierReaderDAO()
        {
            return new UserAttributeNotifierReaderDAOMSSQL();
        }

        public override MessageTemplateReaderDAOSQL GetMessageTemplateReaderDAO()
        {
            return new MessageTemplateReaderDAOMSSQL();
        }
        public override FlagNotifierDAOSQL GetFlagNotifierDAO()
        {
            return new FlagNotifierDAOMSSQL();
        }
        public override ScriptNotifierDAOSQL GetScriptNotifierDAO()
        {
            return new ScriptNotifierDAOMSSQL();
        }

        /// <summary>
        /// Reporting.DAO is a relative namespace name, resolved by searching outward from the
        /// enclosing WelmeRel.Online.DAO namespace, because no using directive imports it.
        /// </summary>
        public override Reporting.DAO.ReportViewerDAOSQL GetReportViewerDAO()
        {
            return new Reporting.DAO.ReportViewerDAOMSSQL();
        }

        public override Reporting.DAO.ReportViewerInstanceReaderDAOSQL GetReportViewerTypeInstanceReaderDAO()
        {
            return new Reporting.DAO.ReportViewerInstanceReaderDAOMSSQL();
        }

        public override Reporting.DAO.StoredReportDAOSQL GetStoredReportDAO()
        {
            return new Reporting.DAO.StoredReportDAOMSSQL();
        }

        public override Reporting.DAO.StoredReportReaderDAOSQL GetStoredReportReaderDAO()
        {
            return new Reporting.DAO.StoredReportReaderDAOMSSQL();
        }

        #endregion

        #region Post Processor Objects

        /// <summary>
        /// The post-processor object is built from its declared SQL-named type, not from an MSSQL
        /// subclass.
        /// </summary>
        public override FatFreakPostProcessorDAOSQL GetFatFreakPostProcessorDAO()
        {
            return new FatFreakPostProcessorDAOSQL();
        }

        #endregion


        #region Expression Evaluator DAO Objects Not Covered

        /// <summary>
        /// The region label groups this expression type apart from the event engine expressions
        /// above. Its factory method works the same way, building the declared type with no
        /// arguments.
        /// </summary>
        public override StringCompareExpressionDAO GetStringCompareExpressionDAO()
        {
            return new StringCompareExpressionDAO();
        }

        #endregion

        #region Template Command Objects

        /// <summary>
        /// The template command reader and writer, and the command bag reader, are each built from
        /// their declared types without an MSSQL subclass.
        /// </summary>
        public override TemplateCmdReaderDAO GetTemplateCmdReaderDAO()
        {
            return new TemplateCmdReaderDAO();
        }

        public override TemplateCmdWriterDAO GetTemplateCmdWriterDAO()
        {
            return new TemplateCmdWriterDAO();
        }

        public override GateCmdBagReaderDAO GetGateCmdBagReaderDAO()
        {
            return new GateCmdBagReaderDAO();
        }


        #endregion
        #region Service Plugin DAO

        /// <summary>
        /// The service plugin writer and reader are separate objects, so reading plugins does not
        /// need a writer instance.
        /// </summary>
        public override ServicePluginDAO GetServicePluginDAO()
        {
            return new ServicePluginDAO();
        }
        public override ServicePluginReaderDAO GetServicePluginReaderDAO()
        {
            return new ServicePluginReaderDAO();
        }

        #endregion

        #region Inet object

        /// <summary>
        /// The provider bag reader and writer are also separate objects, and each call to either
        /// returns a new one.
        /// </summary>
        public override ProviderBagReaderDAO GetProviderBagReaderDAO()
        {
            return new ProviderBagReaderDAO();
        }
        
        public override ProviderBagWriterDAO GetProviderBagWriterDAO()
        {
            return new ProviderBagWriterDAO();
         }

        #endregion

        #region Accumulator DAO

        /// <summary>
        /// Both ids pass unchanged into the constructor, so each writer is bound to one accumulator
        /// and one user. Writing for another pair needs a new call, and the factory does not check
        /// either value.
        /// </summary>
        public override AccumulatorDataWriterDAOSQL GetAccumulatorDataWriterDAO(int iAccumulatorID, int iUserID)
        {
            return new AccumulatorDataWriterDAOMSSQL(iAccumulatorID, iUserID);
        }

        #endregion

        #region Link DAO

        /// <summary>
        /// Link records and link namespaces use separate writer objects, both built with no
        /// arguments.
        /// </summary>
        public override LinkRecordWriterDAOSQL GetLinkRecordWriterDAO()
        {
            return new LinkRecordWriterDAOMSSQL();
        }

        public override LinkNamespaceWriterDAOSQL GetLinkNamespaceWriterDAO()
        {
            return new LinkNamespaceWriterDAOMSSQL();
        }

        #endregion

        #region Unknown Device
        /// <summary>
        /// The failed-login object is the only member in the unknown-device region. It is built
        /// fresh on each call like the rest.
        /// </summary>
        public override FailedLoginDAOSQL GetFailedLoginDAO()
        {
            return new FailedLoginDAOMSSQL();
        }

        #endregion



        /// <summary>
        /// Internal, so these two one-wire members are reachable only from the same assembly. The
        /// reader and writer are separate instances with no shared state.
        /// </summary>
        internal override OneWireReaderDAOSQL GetOneWireReaderDAO()
        {
            return new OneWireReaderDAOMSSQL();
        }

        internal override OneWireWriterDAOSQL GetOneWireWriterDAO()
        {
            return new OneWireWriterDAOMSSQL();
        }
        #endregion

    }
}
