/*
 * Runs each user's cached event rule evaluators on incoming gate messages and adds the resulting
 * events to the shared gateEvents list. For a live message, Process first looks up the vehicle's
 * current driver in the driver status cache and puts that driver in the context as child user. It
 * then evaluates the vehicle's rules, and m_ProcessDriver runs the driver's own rules on a copy of
 * the message. m_childUserForVehicleBeforeInjection keeps the child user from before that swap, so
 * m_Process can hand it to driver-ID rules and put the driver back afterwards. Evaluators are
 * built once per application and user, and the whole cache is disposed when the context asks for a
 * reload or the rule is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Web;
using Privitix.Reflection;
using Privitix.Reflection.Web;

using WelmeRel.Online.Message;
using WelmeRel.Online.Event;
using WelmeRel.Online.Net;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.DriverID;
using Privitix.Configuration;
using NLog;
using Privitix.DAO;
using WelmeRel.Online.Directory.Net;
using Jayrock.Json;
using Jayrock.Json.Conversion;
using WelmeRel.UserImages;
using WelmeRel.Online.Event.DAO;
using WelmeRel.Online.Net.Http.Push;

namespace WelmeRel.Online.Event
{
    [Loadable(Installable = true)]
    public class EventChannelMappingRule : ApplicationRule, ILoadableASCX
    {
        /// <summary>
        /// One logger shared by all instances of the rule.
        /// </summary>
        static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();


        public override void Dispose()
        {
            // Disposes every cached evaluator before the base class releases its own resources.
            ClearEventExpressionEvaluators();
            base.Dispose();
        }

        /// <summary>
        /// Instance state shared across the Process, ProcessHistory and m_Process calls for one
        /// message; it holds the child user the context had before a driver was injected.
        /// </summary>
        private GateUser m_childUserForVehicleBeforeInjection = null;

        public override void Process(WelmeRel.Online.Message.ApplicationRuleContext context, WelmeRel.Online.Message.GateMessage gateMessage, List<GateEventWriter> gateEvents, GateMessageHandle messageHandle)
        {
            // Captured even when no driver is found, so m_Process always has a value to restore
            // for driver-ID rules.
            m_childUserForVehicleBeforeInjection = context.ChildGateUser;
            // Null means the vehicle currently has no driver in the cache, and the context is left
            // unchanged.
            DriverIDStatusBag driverInfo = _DriverCache.GetCurrentDriver(context.GateUser.ID);
            if (driverInfo != null)
            {
                try
                {
                    GateUser driverUser = driverInfo.ChildUser;
                    m_childUserForVehicleBeforeInjection = context.ChildGateUser;
                    // From here on, the vehicle's rules see the driver as the child user.
                    context.SetChildGateUser(driverUser);
                }
                catch (Privitix.DAO.NotFoundException ex)
                {
                    // A driver whose user record is gone is cleaned up instead of failing the
                    // message, and evaluation goes on with the original child user.
                    m_HandleDriverNotFound(context, driverInfo, ex);
                }
            }

            // The vehicle pass runs first and the driver pass second, and both add to the same
            // gateEvents list.
            m_Process(context, gateMessage, gateEvents, messageHandle, false);
            m_ProcessDriver(context, gateMessage, gateEvents, messageHandle);
        }

        /// <summary>
        /// Logs the error, deletes the stored driver status for the vehicle and resets the cache,
        /// so later lookups stop returning the missing driver; errors during the database cleanup
        /// are swallowed.
        /// </summary>
        private void m_HandleDriverNotFound(ApplicationRuleContext context, DriverIDStatusBag driverInfo, NotFoundException ex)
        {
            m_nlog.ErrorException("The driver user was not found. ID=" + driverInfo.ChildUserID, ex);

            try
            {
                // Reset the driver info for this vehcile.
                DriverIDStatusWriter driverStatus = new DriverIDStatusWriter();
                driverStatus.LoadByParentUserID(context.GateUser.ID);
                driverStatus.Remove();
                driverStatus.Update();
            }
            catch (Exception)
            {
            }

            _DriverCache.ResetCurrentDriver();
        }

        /// <summary>
        /// History messages get no driver injection and no driver pass; only the vehicle's own
        /// rules run.
        /// </summary>
        public override void ProcessHistory(WelmeRel.Online.Message.ApplicationRuleContext context, WelmeRel.Online.Message.GateMessage gateMessage, List<GateEventWriter> gateEvents, GateMessageHandle messageHandle)
        {
            m_childUserForVehicleBeforeInjection = context.ChildGateUser;
            m_Process(context, gateMessage, gateEvents, messageHandle, true);
        }

        private void m_Process(WelmeRel.Online.Message.ApplicationRuleContext context, WelmeRel.Online.Message.GateMessage gateMessage, List<GateEventWriter> gateEvents, GateMessageHandle messageHandle, Boolean bProcessHistory)
        {
            int iApplicationID = context.Application.ID;

            // Evaluators are looked up by the context's user, which is the vehicle in the first
            // pass and the driver in the driver pass.
            foreach (EventExpressionEvaluator eventExpEval in GetEventExpressionEvaluators(iApplicationID, context.GateUser.ID))
            {
                DirtyHandler dirty = null;
                try
                {
                    // Only for a non-driver user whose rule contains a DriverIDExpression: that
                    // rule must see the child user from before injection, so it is restored here
                    // and the driver is injected again after evaluation.
                    bool isDriverExp = !context.GateUser.IsDriver // We're not vehicle
                                    && eventExpEval.Expressions.FindIndex(exp => exp is WelmeRel.Online.DriverID.DriverIDExpression) != -1;

                    if (isDriverExp)
                    {
                        context.SetChildGateUser(m_childUserForVehicleBeforeInjection);
                    }

                    if (eventExpEval.ShouldRunLive(context.GateUser.ID))
                    {
                        // Equivalent to !bProcessHistory || SupportHistoryEvaluation: live
                        // messages run every rule that should run live, while history runs only
                        // rules that support it.
                        if (!bProcessHistory || bProcessHistory && eventExpEval.SupportHistoryEvaluation)
                        {
                            if (!context.GateUser.IsDriver)
                            {
                                // While attached, an OnDirty raised during Evaluate resets the
                                // driver cache.
                                dirty = new DirtyHandler(eventExpEval_OnDirty);
                                eventExpEval.OnDirty += dirty;
                            }

                            // Events are appended, not replaced, so both passes share one output
                            // list.
                            gateEvents.AddRange(eventExpEval.Evaluate(context, gateMessage, messageHandle));
                        }
                    }

                    if (isDriverExp)
                    {
                        // Looked up again rather than reusing the earlier result, because OnDirty
                        // may have reset the cache during Evaluate.
                        DriverIDStatusBag driverInfo = _DriverCache.GetCurrentDriver(context.GateUser.ID);
                        if (driverInfo != null)
                        {
                            try
                            {
                                m_childUserForVehicleBeforeInjection = context.ChildGateUser;
                                context.SetChildGateUser(driverInfo.ChildUser);
                            }
                            catch (Privitix.DAO.NotFoundException ex)
                            {
                                m_HandleDriverNotFound(context, driverInfo, ex);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // After logging the rule and application, the exception is rethrown, so the
                    // rules after it are not evaluated for this message.
                    m_nlog.Error(String.Format("Error evaluating {0} ID {1} in {2} ID {3}", eventExpEval.Name, eventExpEval.ID, context.Application.Name, iApplicationID));
                    throw;
                }
                finally
                {
                    if (dirty != null)
                    {
                        // Runs even when evaluation throws, so handlers do not pile up on
                        // evaluators that stay cached across messages.
                        eventExpEval.OnDirty -= dirty;
                    }
                }
            }

            

            // Checked after all rules have run; the whole cache for every application and user is
            // disposed and rebuilt on the next lookup.
            if (context.CheckReloadStateAndReset()) // Some change has been done to evaluators. We need to reload.
            {
                ClearEventExpressionEvaluators();
            }
        }

        void eventExpEval_OnDirty(string strMessage)
        {
            // The message text is ignored; any dirty notice just forces the next lookup to reload
            // the driver.
            _DriverCache.ResetCurrentDriver();
        }

        private void m_ProcessDriver(WelmeRel.Online.Message.ApplicationRuleContext context, WelmeRel.Online.Message.GateMessage gateMessage, List<GateEventWriter> gateEvents, GateMessageHandle messageHandle)
        {
            DriverIDStatusBag driverInfo = _DriverCache.GetCurrentDriver(context.GateUser.ID);
            if (driverInfo != null)
            {
                // NmeaConnection.UserDynamicData is swapped to the driver's data during this pass,
                // and the finally block puts the vehicle's data back.
                UserDynamicDataPushBag oldDynData = NmeaConnection.UserDynamicData;

                try
                {
                    if (context.LiveMessage)
                    {
                        // Only live messages get a new data bag; it copies the vehicle's track
                        // point, calculated speed and device activity and then records the
                        // message.
                        UserDynamicDataPushBag newDynData = new UserDynamicDataPushBag(driverInfo.ChildUser.ID);

                        newDynData.TrackPoint = oldDynData.TrackPoint;
                        newDynData.CalculatedSpeed = oldDynData.CalculatedSpeed;
                        newDynData.DeviceActivity = oldDynData.DeviceActivity;

                        NmeaConnection.UserDynamicData = newDynData;
                        NmeaConnection.UserDynamicData.AddGateMessage(gateMessage);
                    }

                    // The driver becomes the context's gate user, and the vehicle's gate user is
                    // passed as the last argument.
                    ApplicationRuleContext driverContext
                        = new ApplicationRuleContext(
                            context.Application,
                            driverInfo.ChildUser,
                            context.Locale,
                            context.LiveMessage,
                            context.IsHistory,
                            context.GateUser);

                    // Collect the records into a new collection. 
                    List<GateMessageRecord> records = new List<GateMessageRecord>(gateMessage.Records);

                    // Create a new message for the driver.
                    GateMessage m_driverMessage = new GateMessage(
                        gateMessage.LongID,
                        gateMessage.TrackPoint,
                        records.ToArray(),
                        gateMessage.ServerTimeStamp,
                        driverInfo.ChildUserID, gateMessage.DeviceID);

                    // A separate handle, so evaluating the driver's message does not touch the
                    // vehicle message's handle.
                    GateMessageHandle m_driverMessageHandle = new GateMessageHandle(m_driverMessage);

                    // Always evaluated as live, never as history.
                    m_Process(driverContext, m_driverMessage, gateEvents, m_driverMessageHandle, false);
                }
                catch (NotFoundException ex)
                {
                    // Same cleanup as m_HandleDriverNotFound: log, delete the stored driver status
                    // for the vehicle, ignore cleanup errors, then reset the cache.
                    m_nlog.ErrorException("The driver user was not found. ID=" + driverInfo.ChildUserID, ex);

                    try
                    {
                        // Reset the driver info for this vehcile.
                        DriverIDStatusWriter driverStatus = new DriverIDStatusWriter();
                        driverStatus.LoadByParentUserID(context.GateUser.ID);
                        driverStatus.Remove();
                        driverStatus.Update();
                    }
                    catch (Exception)
                    {
                    }

                    _DriverCache.ResetCurrentDriver();
                }
                catch (Exception ex)
                {
                    // Any other failure in the driver pass is logged and swallowed, so the
                    // vehicle's events from the first pass are kept.
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                }
                finally
                {
                    // Restore the original dynamic data to the webUI can find it. 
                    // If we can remove the store. There are probably a lot of CPU consuming
                    // task done while processing messages here. Thinknk about it. 
                    UserDynamicDataPushBag driverDynData = NmeaConnection.UserDynamicData;
                    // For a message that is not live nothing was swapped, so driverDynData is the
                    // vehicle's own bag, and that is what gets published.
                    NmeaConnection.UserDynamicData = oldDynData;

                    UserDynamicDataPushPublisher publisher = MessagePublisherRepository.GetPublisher<UserDynamicDataPushPublisher>();

                    // With no publisher registered, the driver's data is simply not pushed.
                    if (publisher != null)
                        publisher.EnqueueMessage(driverDynData);
                }
            }
        }

        private DriverIDStatusCache m_driverCache = null;
        /// <summary>
        /// Created lazily on first use, one cache per rule instance.
        /// </summary>
        private DriverIDStatusCache _DriverCache
        {
            get
            {
                if (m_driverCache == null)
                    m_driverCache = new DriverIDStatusCache();

                return m_driverCache;
            }
        }

        /// <summary>
        /// Null until the first lookup and again after ClearEventExpressionEvaluators.
        /// </summary>
        private Dictionary<string, List<EventExpressionEvaluator>> m_evaluators; // key = applicationID_userID, value = list of evaluators

        /// <summary>
        /// Clears the event expression evalulators
        /// </summary>
        public void ClearEventExpressionEvaluators()
        {
            if (m_evaluators != null)
            {
                foreach (List<EventExpressionEvaluator> sublist in m_evaluators.Values)
                {
                    // Each evaluator is disposed before the dictionary is dropped, so lists
                    // returned earlier must not be used after a clear.
                    sublist.ForEach(p => p.Dispose());
                }
            }

            m_evaluators = null;        
        }

        /// <summary>
        /// Gets EventChannelMapper objects by rule and application
        /// If the mappers doesn't exists for the rule and application, create it.
        /// If not, return the mappers.
        /// This function should be called instead of the EventChannelMapperreader
        /// that was used before. It keeps track within the memory of the already
        /// processed mappers
        /// </summary>
        internal List<EventExpressionEvaluator> GetEventExpressionEvaluators(int iApplicationID, int iUserID)
        {
            // For example, application 12 and user 345 give the key "12_345".
            string strKey = string.Format("{0}_{1}",iApplicationID,iUserID);

            if (m_evaluators == null)
            {
                m_evaluators = new Dictionary<string, List<EventExpressionEvaluator>>();
            }

            // The list is built only on the first request for a key; later calls return the same
            // cached list instance.
            if (!m_evaluators.ContainsKey(strKey))
            {
                using (var man = new Privitix.Templating.TemplateManager())
                {
                    var p = Privitix.Templating.TemplateLib.EventRules.DriverRule_001;
                    var tmp = man.GetTemplateByGuidAndParent(p.ObjectGuid,iApplicationID);
                    // The application's copy of the default driver rule template; 0 when there is
                    // none, which turns off the removal below.
                    int iDefaultDriverRule = tmp != null ? tmp.ObjectID : 0;

                    var eventExpressionReader = new EventExpressionEvaluatorReader();

                    var bDefaultDriverRuleFound = false;

                    List<EventExpressionEvaluator> lst = new List<EventExpressionEvaluator>();
                    foreach (var eventExpEval in eventExpressionReader.GetByUserAndApplication(iUserID, iApplicationID, true))
                    {
                        // Set once any rule other than the default one contains a
                        // DriverIDExpression.
                        if (iDefaultDriverRule > 0 && !bDefaultDriverRuleFound && 
                            eventExpEval.ID != iDefaultDriverRule && eventExpEval.Expressions.Exists(exp => exp is DriverIDExpression))
                        {
                            bDefaultDriverRuleFound = true;
                        }

                        lst.Add(eventExpEval);
                    }


                    // The default driver rule is dropped when the user has their own driver-ID
                    // rule.
                    if (bDefaultDriverRuleFound)
                        lst.RemoveAll(rule => rule.ID == iDefaultDriverRule);

                    // Sorts in descending order on "contains a DriverIDExpression". For a driver
                    // rule first and a plain rule second, false.CompareTo(true) is -1, so driver
                    // rules come first; List.Sort is unstable, so order within each group is not
                    // kept.
                    lst.Sort((first, second) =>
                    {
                        var bFirstIsDriverRule = first.Expressions.FindIndex(x => x is DriverIDExpression) != -1;
                        return (second.Expressions.FindIndex(x => x is DriverIDExpression) != -1).CompareTo(bFirstIsDriverRule);
                    });

                    m_evaluators[strKey] = lst;
                }
            }
            return m_evaluators[strKey];
        }

        public override void Install(LoadableType typeInfo)
        {
            // Install creates and saves a new enabled rule with execution order 100.
            EventChannelMappingRule rule = new EventChannelMappingRule();
            rule.Name = "Event to Channel Mapper";
            rule.Description = "Dispatch incoming message labels to channels";
            rule.ExecutionOrder = 100;
            rule.Enabled = true;

            rule.Update(); 

        }

        #region ILoadableASCX Members

        public string VirtualASCXFilePath
        {
            // The configuration control shown for this rule.
            get { return "~/WebControls/ChannelRuleControl.ascx"; }
        }

        #endregion
    }
}
