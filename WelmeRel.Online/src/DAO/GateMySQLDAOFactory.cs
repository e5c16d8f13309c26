/*
 * Maps every DAO getter of GateDAOFactory to a concrete class and returns a fresh instance on each
 * call, so two calls never hand back the same object. Most getters build a ...MySQL class, which
 * must be assignable to the declared SQL type. Several build the declared type itself, and some
 * return classes whose names differ from the getter. Getters that take IDs pass them unchanged to
 * the constructor without checking them. The class has no fields, so its getters can be called in
 * any order and any number of times.
 */
using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory.DAO;

namespace WelmeRel.Online.DAO
{
	/// <summary>
	/// A Factory for MySql DAOs. 
	/// Has no state.
	/// </summary>
	public class GateMySQLDAOFactory : GateDAOFactory
	{
		/// <summary>
		/// Gets an OutgoingWebServiceListDAO
		/// </summary>
		public override Directory.WebService.DAO.OutgoingWebServiceListDAOSQL GetOutgoingWebServiceListDAO()
		{
			// Builds the declared OutgoingWebServiceListDAOSQL type itself; no MySQL-named class
			// is involved for outgoing web service lists.
			return new Directory.WebService.DAO.OutgoingWebServiceListDAOSQL();
		}

		public override Directory.WebService.DAO.OutgoingWebServiceDAOSQL GetOutgoingWebServiceDAO()
		{
			// Likewise returns the declared OutgoingWebServiceDAOSQL type directly, so both
			// outgoing web service getters follow one construction pattern.
			return new Directory.WebService.DAO.OutgoingWebServiceDAOSQL();
		}

		/// <summary>
		/// Gets an GateUserDAO
		/// </summary>
		public override Directory.DAO.GateUserDAOSQL GetGateUserDAO()
		{
			// Returns the MySQL variant behind a GateUserDAOSQL reference; callers reach only
			// members visible on GateUserDAOSQL unless they cast.
			return new Directory.DAO.GateUserDAOMySQL();
		}

		public override Directory.Buddy.DAO.BuddyGroupDAOSQL GetBuddyGroupDAO()
		{
			// Constructed fresh on each call, so a buddy group DAO obtained here carries no state
			// from earlier calls.
			return new Directory.Buddy.DAO.BuddyGroupDAOMySQL();
		}

		/// <summary>
		/// Gets an BuddyGroupCollectionDAO
		/// </summary>
		public override Directory.Buddy.DAO.BuddyGroupCollectionDAOSQL GetBuddyGroupCollectionDAO()
		{
			return new Directory.Buddy.DAO.BuddyGroupCollectionDAOMySQL();
		}

		/// <summary>
		/// Gets an GateUserCollectionDAO
		/// </summary>
		public override Directory.DAO.GateUserCollectionDAOSQL GetGateUserCollectionDAO()
		{
			// The collection DAO for gate users is separate from the single-user DAO above and
			// from the search and reader DAOs.
			return new Directory.DAO.GateUserCollectionDAOMySQL();
		}

		/// <summary>
		/// Gets an VehicleGroupDAO
		/// </summary>
		public override Directory.Vehicle.DAO.VehicleGroupDAOSQL GetVehicleGroupDAO()
		{
			// The vehicle group getters follow the same pattern: each call yields a new MySQL
			// instance typed as its SQL base.
			return new Directory.Vehicle.DAO.VehicleGroupDAOMySQL();
		}


		/// <summary>
		/// Gets an VehicleGroupCollectionDAO
		/// </summary>
		public override Directory.Vehicle.DAO.VehicleGroupCollectionDAOSQL GetVehicleGroupCollectionDAO()
		{
			return new Directory.Vehicle.DAO.VehicleGroupCollectionDAOMySQL();
		}

		/// <summary>
		/// Gets an GateUserSearchDAO
		/// </summary>
		public override Directory.DAO.GateUserSearchDAOSQL GetGateUserSearchDAO()
		{
			return new Directory.DAO.GateUserSearchDAOMySQL();
		}

		/// <summary>
		/// Gets an GroupSearchDAO
		/// </summary>
		public override Directory.DAO.GroupSearchDAOSQL GetGroupSearchDAO()
		{
			return new Directory.DAO.GroupSearchDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceDAO
		/// </summary>
		public override Directory.DAO.DeviceDAOSQL GetDeviceDAO()
		{
			return new Directory.DAO.DeviceDAOMySQL();
		}

		/// <summary>
		/// Gets an ProtocolDAO
		/// </summary>
		public override Net.DAO.ProtocolDAOSQL GetProtocolDAO()
		{
			return new Net.DAO.ProtocolDAOMySQL();
		}

		/// <summary>
		/// Gets an ProtocolVersionDAO
		/// </summary>
		public override Net.DAO.ProtocolVersionDAOSQL GetProtocolVersionDAO()
		{
			// Protocol and protocol version DAOs come from Net.DAO, while the protocol reader near
			// the end comes from Directory.DAO.
			return new Net.DAO.ProtocolVersionDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceSearchDAO
		/// </summary>
		public override Directory.DAO.DeviceSearchDAOSQL GetDeviceSearchDAO()
		{
			return new Directory.DAO.DeviceSearchDAOMySQL();
		}

		/// <summary>
		/// Gets an RecorderRuleReaderDAO
		/// </summary>
		public override Message.DAO.RecorderRuleReaderDAOSQL GetRecorderRuleReaderDAO(int iChainId)
		{
			// iChainId goes straight into the reader's constructor; any value, including zero or a
			// negative number, is accepted here and left to that constructor.
			return new Message.DAO.RecorderRuleReaderDAOMySQL(iChainId);
		}

		/// <summary>
		/// Gets an RecorderRuleDAO
		/// </summary>
		public override Message.DAO.RecorderRuleDAOSQL GetRecorderRuleDAO()
		{
			return new Message.DAO.RecorderRuleDAOMySQL();
		}

		/// <summary>
		/// Gets an ApplicationRuleDAO
		/// </summary>
		public override Message.DAO.ApplicationRuleDAOSQL GetApplicationRuleDAO()
		{
			return new Message.DAO.ApplicationRuleDAOMySQL();
		}

		/// <summary>
		/// Gets an ApplicationRuleReaderDAO
		/// </summary>
		public override Message.DAO.ApplicationRuleReaderDAOSQL GetApplicationRuleReaderDAO(int iChainId)
		{
			// Same as GetRecorderRuleReaderDAO: the chain ID is forwarded unchanged, so 7 yields a
			// reader built with 7.
			return new Message.DAO.ApplicationRuleReaderDAOMySQL(iChainId);
		}

		/// <summary>
		/// Gets an GateMessageWriterDAO
		/// </summary>
		public override Message.DAO.GateMessageWriterDAOSQL GetGateMessageWriterDAO()
		{
			// Writer for gate messages; the matching reader comes from GetGateMessageReaderDAO
			// further down.
			return new Message.DAO.GateMessageWriterDAOMySQL();
		}

		/// <summary>
		/// Gets an RuleChainDAO
		/// </summary>
		public override Message.DAO.RuleChainDAOSQL GetRuleChainDAO()
		{
			return new Message.DAO.RuleChainDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceDefinitionDAO
		/// </summary>
		public override DeviceDefinitionDAOSQL GetDeviceDefinitionDAO()
		{
			// DeviceDefinitionDAOSQL has no namespace prefix, so it resolves through the enclosing
			// namespace or the file's usings, unlike the qualified names elsewhere.
			return new DeviceDefinitionDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceDefinitionReaderDAO
		/// </summary>
		public override DeviceDefinitionReaderDAOSQL GetDeviceDefinitionReaderDAO()
		{
			return new DeviceDefinitionReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceDefinitionMapperReaderDAO
		/// </summary>
		public override Message.DAO.DeviceDefinitionMapperReaderDAOSQL GetDeviceDefinitionMapperReaderDAO()
		{
			return new Message.DAO.DeviceDefinitionMapperReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an GateCmdReaderDAO
		/// </summary>
		public override Command.DAO.GateCmdReaderDAOSQL GetGateCmdReaderDAO()
		{
			// Partly qualified names such as Command.DAO resolve through the enclosing
			// WelmeRel.Online namespace, which is the same namespace later getters spell out in
			// full.
			return new Command.DAO.GateCmdReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an GateCmdDAO
		/// </summary>
		public override Command.DAO.GateCmdDAOSQL GetGateCmdDAO()
		{
			return new Command.DAO.GateCmdDAOMySQL();
		}

		/// <summary>
		/// Gets an GateMessageRecordLatestWriterDAO
		/// </summary>
		public override Message.DAO.GateMessageRecordLatestWriterDAO GetGateMessageRecordLatestWriterDAO()
		{
			// The declared type GateMessageRecordLatestWriterDAO has no SQL suffix; the MySQL
			// class returned must still derive from or implement it.
			return new Message.DAO.GateMessageRecordLatestWriterDAOMySQL();
		}

		/// <summary>
		/// Gets an GateEventWriterDAO
		/// </summary>
		public override Event.DAO.GateEventWriterDAOSQL GetGateEventWriterDAO()
		{
			return new Event.DAO.GateEventWriterDAOMySQL();
		}

		/// <summary>
		/// Gets an ListenerDAO
		/// </summary>
		public override Net.DAO.ListenerDAOSQL GetListenerDAO()
		{
			// Listener, listener reader and listener connection-test DAOs have three separate
			// getters, each constructing its own MySQL class.
			return new Net.DAO.ListenerDAOMySQL();
		}

		/// <summary>
		/// Gets an ListenerReaderDAO
		/// </summary>
		public override Net.DAO.ListenerReaderDAOSQL GetListenerReaderDAO()
		{
			return new Net.DAO.ListenerReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an ListenerConnTestDAO
		/// </summary>
		public override Net.DAO.ListenerConnTestDAOSQL GetListenerConnTestDAO()
		{
			return new Net.DAO.ListenerConnTestDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceDefinitionMapperDAO
		/// </summary>
		public override Message.DAO.DeviceDefinitionMapperDAO GetDeviceDefinitionMapperDAO()
		{
			// Returns the declared DeviceDefinitionMapperDAO type itself rather than a MySQL-named
			// class, unlike the mapper reader and mapper collection getters.
			return new Message.DAO.DeviceDefinitionMapperDAO();
		}

		/// <summary>
		/// Gets an GateMessageReaderBaseDAOSQL
		/// </summary>
		public override Message.DAO.GateMessageReaderBaseDAOSQL GetGateMessageReaderDAO()
		{
			// The getter name drops 'Base' while the declared type keeps it; callers see the
			// returned GateMessageReaderDAOMySQL only as GateMessageReaderBaseDAOSQL.
			return new Message.DAO.GateMessageReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an GatePostProcessorReaderDAOSQL
		/// </summary>
		public override PostProcessing.DAO.GatePostProcessorReaderDAOSQL GetGatePostProcessorReaderDAO()
		{
			return new PostProcessing.DAO.GatePostProcessorReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an GatePostProcessorDAOSQL
		/// </summary>
		public override PostProcessing.DAO.GatePostProcessorDAOSQL GetGatePostProcessorDAO()
		{
			return new PostProcessing.DAO.GatePostProcessorDAOMySQL();
		}

		/// <summary>
		/// Gets an TrackGateDataReaderDAOSQL
		/// </summary>
		public override PostProcessing.DAO.TrackGateDataReaderDAOSQL GetTrackGateDataReaderDAO()
		{
			return new PostProcessing.DAO.TrackGateDataReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an TrackPostProcessorLogDAOSQL
		/// </summary>
		override internal PostProcessing.DAO.TrackPostProcessorLogDAOSQL GetTrackPostProcessorLogDAO(int iPostProcId)
		{
			// Internal override, so only code in the same assembly can call it, matching the
			// internal member it overrides; iPostProcId is forwarded unchanged.
			return new PostProcessing.DAO.TrackPostProcessorLogDAOMySQL(iPostProcId);
		}

		/// <summary>
		/// Gets an TrackInfoModWriterDAOSQL
		/// </summary>
		public override PostProcessing.DAO.TrackInfoModWriterDAOSQL GetTrackInfoModWriterDAO()
		{
			return new PostProcessing.DAO.TrackInfoModWriterDAOMySQL();
		}

		/// <summary>
		/// Gets the writer of post-processed points of the old track storage
		/// </summary>
		public override PostProcessing.DAO.ITrackDataModWriterDAOSQL GetTrackDataModWriterDAO()
		{
			// The declared return type is the ITrackDataModWriterDAOSQL interface, so the returned
			// TrackDataModDAOMySQL is used only through that interface's members.
			return new PostProcessing.DAO.TrackDataModDAOMySQL();
		}

		/// <summary>
		/// Gets an TrackPostProcessorLogReaderDAO
		/// </summary>
		public override PostProcessing.DAO.TrackPostProcessorLogReaderDAO GetTrackPostProcessorLogReaderDAO()
		{
			return new PostProcessing.DAO.TrackPostProcessorLogReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an ApplicationDefinitionWriterDAO
		/// </summary>
		public override Directory.DAO.ApplicationDefinitionWriterDAOSQL GetApplicationDefinitionWriterDAO()
		{
			// Writer and reader for application definitions are separate classes, and each call to
			// either getter makes a new one.
			return new Directory.DAO.ApplicationDefinitionWriterDAOMySQL();
		}

		/// <summary>
		/// Gets an ApplicationDefinitionReaderDAO
		/// </summary>
		public override Directory.DAO.ApplicationDefinitionReaderDAOSQL GetApplicationDefinitionReaderDAO()
		{
			return new Directory.DAO.ApplicationDefinitionReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an SmsProxyDAO
		/// </summary>
		public override Directory.Sms.DAO.SmsProxyDAOSQL GetSmsProxyDAO()
		{
			// SMS proxy and SMS proxy queue DAOs are separate classes in Directory.Sms.DAO, each
			// newly constructed per call.
			return new Directory.Sms.DAO.SmsProxyDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceReaderDAO
		/// </summary>
		public override Directory.DAO.DeviceReaderDAOSQL GetDeviceReaderDAO()
		{
			return new Directory.DAO.DeviceReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an SmsProxyQueueDAOSQL
		/// </summary>
		public override Directory.Sms.DAO.SmsProxyQueueDAOSQL GetSmsProxyQueueDAO()
		{
			return new Directory.Sms.DAO.SmsProxyQueueDAOMySQL();
		}

		/// <summary>
		/// Gets an ProtocolReaderDAO
		/// </summary>
		public override WelmeRel.Online.Directory.DAO.ProtocolReaderDAOSQL GetProtocolReaderDAO()
		{
			// Written fully qualified, though it names the same WelmeRel.Online.Directory.DAO
			// namespace that the shorter Directory.DAO references in this class reach.
			return new WelmeRel.Online.Directory.DAO.ProtocolReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an MobileNetworkReaderDAO
		/// </summary>
		public override Directory.DAO.MobileNetworkReaderDAOSQL GetMobileNetworkReaderDAO()
		{
			return new Directory.DAO.MobileNetworkReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an DeviceDefinitionMapperCollectionDAOSQL
		/// </summary>
		public override Message.DAO.DeviceDefinitionMapperCollectionDAOSQL GetDeviceDefinitionMapperCollectionDAO()
		{
			return new Message.DAO.DeviceDefinitionMapperCollectionDAOMySQL();
		}

		/// <summary>
		/// Returns a new CmdQueueCleanupDAOMySQL typed as CmdQueueCleanupDAO.
		/// </summary>
		public override Command.DAO.CmdQueueCleanupDAO GetCmdQueueCleanupDAO()
		{
			return new Command.DAO.CmdQueueCleanupDAOMySQL();
		}

		/// <summary>
		/// Gets an CmdQueueItemDAO
		/// </summary>
		public override Command.DAO.CmdQueueItemDAO GetCmdQueueItemDAO()
		{
			// The item DAO and the item reader DAO for the command queue come from two getters,
			// each returning its own MySQL class.
			return new Command.DAO.CmdQueueItemDAOMySQL();
		}

		public override WelmeRel.Online.Command.DAO.CmdQueueDAOSQL GetCmdQueueDAO()
		{
			// Builds the declared CmdQueueDAOSQL type itself, while the neighbouring queue item
			// getters return MySQL-named classes.
			return new WelmeRel.Online.Command.DAO.CmdQueueDAOSQL();
		}

		public override WelmeRel.Online.Command.DAO.CmdQueueItemReaderDAO GetCmdQueueItemReaderDAO()
		{
			return new WelmeRel.Online.Command.DAO.CmdQueueItemReaderDAOMySQL();
		}

		/// <summary>
		/// Gets an CmdArgDAOSQL
		/// </summary>
		public override Command.DAO.CmdArgDAOSQL GetCmdArgDAO()
		{
			// CmdArgDAOSQL is constructed directly; no MySQL-named variant is used for command
			// arguments.
			return new Command.DAO.CmdArgDAOSQL();
		}

		/// <summary>
		/// Gets an GateEventReaderDAO
		/// </summary>
		public override Event.DAO.GateEventReaderDAOSQL GetGateEventReaderDAO()
		{
			return new Event.DAO.GateEventReaderDAOMySQL();
		}

		public override Event.DAO.EventExpressionEvaluatorReaderDAOSQL GetEventExpressionEvaluatorReaderDAO()
		{
			// The returned class is named EventExpressionEvaluatorReaderMySQL, without the DAO
			// infix the other MySQL classes carry; it must still be assignable to
			// EventExpressionEvaluatorReaderDAOSQL.
			return new Event.DAO.EventExpressionEvaluatorReaderMySQL();
		}

		public override Event.DAO.AnalogMessageExpressionDAOSQL GetAnalogMessageFieldExpressionDAO()
		{
			// Getter names say MessageField while the returned classes say MessageExpression; the
			// analog, digital and derivate getters all map this way.
			return new Event.DAO.AnalogMessageExpressionDAOMySQL();
		}

		public override Event.DAO.ScriptExpressionDAOSQL GetScriptExpressionDAO()
		{
			return new Event.DAO.ScriptExpressionDAOMySQL();
		}

		public override Event.DAO.DigitalMessageExpressionDAOSQL GetDigitalMessageFieldExpressionDAO()
		{
			return new Event.DAO.DigitalMessageExpressionDAOMySQL();
		}

		public override Event.DAO.DerivateMessageExpressionDAOSQL GetDerivateMessageFieldExpressionDAO()
		{
			// Written with the full WelmeRel.Online prefix, which resolves to the same Event.DAO
			// namespace the neighbouring getters use.
			return new WelmeRel.Online.Event.DAO.DerivateMessageExpressionDAOMySQL();
		}

		public override Event.DAO.EventExpressionEvaluatorWriterDAOSQL GetEventExpressionEvaluatorWriterDAO()
		{
			return new Event.DAO.EventExpressionEvaluatorWriterDAOMySQL();
		}

		public override Event.DAO.GeofenceEventExpressionDAOSQL GetGeofenceEventExpressionDAO()
		{
			// Geofence and integrity event expression DAOs each have their own getter, and both
			// return MySQL classes in Event.DAO.
			return new Event.DAO.GeofenceEventExpressionDAOMySQL();
		}

		public override Event.DAO.IntegrityEventExpressionDAOSQL GetIntegrityEventExpressionDAO()
		{
            return new Event.DAO.IntegrityEventExpressionDAOMySQL();
		}

		public override Event.DAO.EventExpressionStateWriterDAO GetEventExpressionStateWriterDAO()
		{
			// Returns the declared EventExpressionStateWriterDAO type itself; the string compare
			// expression getter below does the same.
			return new Event.DAO.EventExpressionStateWriterDAO();
		}

		public override Event.DAO.StringCompareExpressionDAO GetStringCompareExpressionDAO()
		{
			return new Event.DAO.StringCompareExpressionDAO();
		}

		public override Event.DAO.DayOfWeekPeriodEvaluatorConditionDAOSQL GetDayOfWeekPeriodEvaluatorConditionDAO()
		{
			return new Event.DAO.DayOfWeekPeriodEvaluatorConditionDAOMySQL();
		}

		public override Event.DAO.EventDurationEvaluatorConditionDAOSQL GetEventDurationEvaluatorConditionDAO()
		{
			return new Event.DAO.EventDurationEvaluatorConditionDAOMySQL();
		}

		public override Event.DAO.EventWriterDAOSQL GetEventWriterDAO()
		{
			return new Event.DAO.EventWriterDAOMySQL();
		}

		public override Event.DAO.EventReaderDAOSQL GetEventReaderDAO()
		{
			// Event reading builds the declared EventReaderDAOSQL itself, while GetEventWriterDAO
			// returns EventWriterDAOMySQL.
			return new Event.DAO.EventReaderDAOSQL();
		}

		public override Scripting.DAO.ScriptEditorContextManagerDAOSQL GetScriptEditorContextManagerDAO()
		{
			// Scripting has a single DAO getter here, for the script editor context manager.
			return new Scripting.DAO.ScriptEditorContextManagerDAOMySQL();
		}

		public override Directory.DAO.GeofenceTagWriterDAOSQL GetGeofenceTagWriterDAO()
		{
			return new Directory.DAO.GeofenceTagWriterDAOMySQL();
		}

		public override Directory.DAO.GeofenceTagReaderDAOSQL GetGeofenceTagReaderDAO()
		{
			return new Directory.DAO.GeofenceTagReaderDAOMySQL();
		}

		public override Directory.DAO.ViewWriterDAOSQL GetViewWriterDAO()
		{
			return new Directory.DAO.ViewWriterDAOMySQL();
		}

		public override Directory.DAO.ViewReaderDAOSQL GetViewReaderDAO()
		{
			return new Directory.DAO.ViewReaderDAOMySQL();
		}

		public override Directory.DAO.GateUserReaderDAOSQL GetGateUserReaderDAO()
		{
			return new Directory.DAO.GateUserReaderDAOMySQL();
		}

		override internal WelmeRel.Online.DriverID.DAO.DriverIDStatusReaderDAO GetDriverIDStatusReaderDAO()
		{
			// Internal override, callable only within this assembly; returns the MySQL driver ID
			// status reader.
			return new WelmeRel.Online.DriverID.DAO.DriverIDStatusReaderDAOMySQL();
		}

		public override Geofence.DAO.CircularGeofenceDAOSQL GetCircularGeofenceWriterDAO()
		{
			// Getter names say Writer, while each geofence class returned is a plain ...DAOMySQL;
			// circular, polygon and route geofences each get their own class.
			return new Geofence.DAO.CircularGeofenceDAOMySQL();
		}

		public override Geofence.DAO.PolygonGeofenceDAOSQL GetPolygonGeofenceWriterDAO()
		{
			return new Geofence.DAO.PolygonGeofenceDAOMySQL();
		}

		public override Geofence.DAO.RouteGeofenceDAOSQL GetRouteGeofenceWriterDAO()
		{
			return new Geofence.DAO.RouteGeofenceDAOMySQL();
		}

		public override Geofence.DAO.GeofenceCollectionDAOSQL GetGeofenceCollectionDAO()
		{
			return new Geofence.DAO.GeofenceCollectionDAOMySQL();
		}

		public override Notification.DAO.CommandNotifierDAOSQL GetCommandNotifierDAO()
		{
			return new Notification.DAO.CommandNotifierDAOMySQL();
		}

		public override Notification.Email.DAO.EmailNotifierDAOSQL GetEmailNotifierDAO()
		{
			return new Notification.Email.DAO.EmailNotifierDAOMySQL();
		}

		public override Notification.Email.DAO.EmailSelfNotifierDAOSQL GetEmailSelfNotifierDAO()
		{
			// The email and SMS self-notifier getters are separate from the plain notifier getters
			// and return distinct MySQL classes.
			return new Notification.Email.DAO.EmailSelfNotifierDAOMySQL();
		}

		public override Notification.Sms.DAO.SmsNotifierDAOSQL GetSmsNotifierDAO()
		{
			return new Notification.Sms.DAO.SmsNotifierDAOMySQL();
		}

		public override Notification.Sms.DAO.SmsSelfNotifierDAOSQL GetSmsSelfNotifierDAO()
		{
			return new Notification.Sms.DAO.SmsSelfNotifierDAOMySQL();
		}

		public override Notification.UserAttribute.DAO.UserAttributeNotifierDAOSQL GetUserAttributeNotifierDAO()
		{
			return new Notification.UserAttribute.DAO.UserAttributeNotifierDAOMySQL();
		}

		public override Notification.UserAttribute.DAO.UserAttributeNotifierReaderDAOSQL GetUserAttributeNotifierReaderDAO()
		{
			return new Notification.UserAttribute.DAO.UserAttributeNotifierReaderDAOMySQL();
		}

		public override Message.DAO.MessageTemplateReaderDAOSQL GetMessageTemplateReaderDAO()
		{
			return new Message.DAO.MessageTemplateReaderDAOMySQL();
		}

		public override Notification.Flag.DAO.FlagNotifierDAOSQL GetFlagNotifierDAO()
		{
			// Fully qualified like GetDerivateMessageFieldExpressionDAO, and it resolves to the
			// same Notification.Flag.DAO namespace as the shorter declared return type.
			return new WelmeRel.Online.Notification.Flag.DAO.FlagNotifierDAOMySQL();
		}

		public override Notification.Script.DAO.ScriptNotifierDAOSQL GetScriptNotifierDAO()
		{
			return new Notification.Script.DAO.ScriptNotifierDAOMySQL();
		}

		public override Reporting.DAO.ReportViewerDAOSQL GetReportViewerDAO()
		{
			return new Reporting.DAO.ReportViewerDAOMySQL();
		}

		public override Reporting.DAO.ReportViewerInstanceReaderDAOSQL GetReportViewerTypeInstanceReaderDAO()
		{
			// The getter name includes 'Type', but the class built is
			// ReportViewerInstanceReaderDAOMySQL, typed as ReportViewerInstanceReaderDAOSQL.
			return new Reporting.DAO.ReportViewerInstanceReaderDAOMySQL();
		}

		public override Reporting.DAO.StoredReportDAOSQL GetStoredReportDAO()
		{
			return new Reporting.DAO.StoredReportDAOMySQL();
		}

		public override Reporting.DAO.StoredReportReaderDAOSQL GetStoredReportReaderDAO()
		{
			// Stored reports have a DAO and a separate reader DAO, both MySQL classes from
			// Reporting.DAO.
			return new Reporting.DAO.StoredReportReaderDAOMySQL();
		}

		public override PostProcessing.DAO.FatFreakPostProcessorDAOSQL GetFatFreakPostProcessorDAO()
		{
			// Builds the declared FatFreakPostProcessorDAOSQL directly, unlike the other
			// post-processing getters.
			return new PostProcessing.DAO.FatFreakPostProcessorDAOSQL();
		}

		public override Command.Template.DAO.TemplateCmdReaderDAO GetTemplateCmdReaderDAO()
		{
			// The template command reader and writer use the declared types as they are; so do the
			// command bag reader, service plugin and provider bag getters below.
			return new Command.Template.DAO.TemplateCmdReaderDAO();
		}

		public override Command.Template.DAO.TemplateCmdWriterDAO GetTemplateCmdWriterDAO()
		{
			return new Command.Template.DAO.TemplateCmdWriterDAO();
		}

		public override Command.DAO.GateCmdBagReaderDAO GetGateCmdBagReaderDAO()
		{
			return new Command.DAO.GateCmdBagReaderDAO();
		}

		/// <summary>
		/// Gets an ServicePluginDAO
		/// </summary>
		public override Directory.Service.DAO.ServicePluginDAO GetServicePluginDAO()
		{
			return new Directory.Service.DAO.ServicePluginDAO();
		}

		/// <summary>
		/// Gets an ServicePluginReaderDAO
		/// </summary>
		public override Directory.Service.DAO.ServicePluginReaderDAO GetServicePluginReaderDAO()
		{
			return new Directory.Service.DAO.ServicePluginReaderDAO();
		}

		public override Net.DAO.ProviderBagReaderDAO GetProviderBagReaderDAO()
		{
			return new Net.DAO.ProviderBagReaderDAO();
		}

		public override Net.DAO.ProviderBagWriterDAO GetProviderBagWriterDAO()
		{
			return new Net.DAO.ProviderBagWriterDAO();
		}

		public override Accumulator.DAO.AccumulatorDataWriterDAOSQL GetAccumulatorDataWriterDAO(int iAccumulatorID, int iUserID)
		{
			// iAccumulatorID is passed first and iUserID second, in the constructor's parameter
			// order; a call site that swaps them still compiles, since both are int.
			return new Accumulator.DAO.AccumulatorDataWriterDAOMySQL(iAccumulatorID, iUserID);
		}

		public override Link.DAO.LinkRecordWriterDAOSQL GetLinkRecordWriterDAO()
		{
			return new Link.DAO.LinkRecordWriterDAOMySQL();
		}

		public override Link.DAO.LinkNamespaceWriterDAOSQL GetLinkNamespaceWriterDAO()
		{
			return new Link.DAO.LinkNamespaceWriterDAOMySQL();
		}

		public override UnknownDevice.DAO.FailedLoginDAOSQL GetFailedLoginDAO()
		{
			// Failed-login DAO for unknown devices, typed as FailedLoginDAOSQL and built as its
			// MySQL class.
			return new UnknownDevice.DAO.FailedLoginDAOMySQL();
		}

		override internal Directory.DAO.OneWireReaderDAOSQL GetOneWireReaderDAO()
		{
			// Both one-wire getters are internal overrides, so code outside the assembly cannot
			// obtain these DAOs from the factory.
			return new Directory.DAO.OneWireReaderDAOMySQL();
		}

		override internal Directory.DAO.OneWireWriterDAOSQL GetOneWireWriterDAO()
		{
			return new Directory.DAO.OneWireWriterDAOMySQL();
		}
	}
}
