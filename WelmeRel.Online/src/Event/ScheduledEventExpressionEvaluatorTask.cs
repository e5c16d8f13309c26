/*
 * Runs one scheduled event rule, named by task parameters, against a set of users. Execute only
 * queues _DoExecute on RoundTripDispatcher. _DoExecute reads the rule and application IDs and may
 * set the rule's ScheduleTime. It then either records a finish-on-precondition for each selected
 * user or evaluates the rule per user through _EvaluateForUser. The rule object is loaded lazily
 * through _EventRule from _iEventRuleID, so that ID must be set before the property is first read.
 * Per-user failures are logged and skipped, and a missing rule removes the task from the
 * scheduler.
 */
using System;
using System.Collections.Generic;
using Privitix.Scheduling;
using WelmeRel.Online.Directory.Net;
using Privitix.Functional.Linq;
using Privitix.DAO;
using WelmeRel.Online.Directory;
using Privitix.Directory;
using WelmeRel.Online.Event.DAO;
using Privitix.Profiling;
using WelmeRel.Online.ApplicationConsole;
using Privitix.Localization;
using WelmeRel.Online.Message;
using WelmeRel.Online.Net;
using Privitix.DomainEvent;
using NLog;
using System.Data;

namespace WelmeRel.Online.Event
{
    public class ScheduledEventExpressionEvaluatorTask : IScheduledTask, Privitix.ObjectEvent.IPublisher
    {
        private static new NLog.Logger _nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled on the first read of _EventRule and then kept for the life of this task instance,
        /// so later executions and later users reuse the same object.
        /// </summary>
        private EventExpressionEvaluator _evalInstance = null;
        /// <summary>
        /// Set from the EventExpressionEvaluatorID parameter in _DoExecute. It stays 0 until an
        /// execution gets that far.
        /// </summary>
        protected int _iEventRuleID = 0;

        #region IScheduledTask Members

        public int ID
        {
            get { return -1; }
        }

        #endregion

        /// <summary>
        /// Loads the rule by _iEventRuleID and throws EventRuleNotFound when the reader returns
        /// null. Nothing is cached in that case, so the next read queries again.
        /// </summary>
        private EventExpressionEvaluator _EventRule
        {
            get
            {
                if (_evalInstance == null)
                {
                    _evalInstance = new EventExpressionEvaluatorReader().GetById(_iEventRuleID);

                    if (_evalInstance == null)
                    {
                        throw new EventRuleNotFound();
                    }
                }

                return _evalInstance;
            }
        }

        /// <summary>
        /// Thrown only by _EventRule. _DoExecute removes the task only when this escapes the
        /// per-user try blocks, as from the ScheduleTime step or from _GetUsers when no UserID is
        /// given; inside those blocks it is just logged.
        /// </summary>
        private class EventRuleNotFound : Exception
        {

        }

        //implements IScheduledTask
        public void Execute(ITaskExecutionContext context)
        {
            // The work is handed to RoundTripDispatcher, keyed by this object's hash code, rather
            // than run here. When Enqueue returns false, _DoExecute is not queued and the error
            // below is the only trace.
            bool ret = RoundTripDispatcher.GetInstance().Enqueue(
                this.GetHashCode(),
                () =>
                {
                    _DoExecute(context);
                }
            );

            if (false == ret)
            {
                _nlog.Error(string.Format(
                   "Failed to Enqueue message in {0}. RoundTripDispatcher has been disposed.",
                   this.GetType()
                 )
               );
            }
        }

        /// <summary>
        /// Does nothing unless both EventExpressionEvaluatorID and ApplicationID exist and are
        /// GenericParameter; UserID, FinishOnPreCondition and ScheduleTime are optional. The casts
        /// unbox Value, so those parameters must hold exactly int or bool.
        /// </summary>
        private void _DoExecute(ITaskExecutionContext context)
        {
            ITaskParameter idParameter = context.TaskDescription.GetParameter("EventExpressionEvaluatorID");
            ITaskParameter appParameter = context.TaskDescription.GetParameter("ApplicationID");
            ITaskParameter userIdforSessionParameter = context.TaskDescription.GetParameter("UserID");
            ITaskParameter finishOnPreConditionParameter = context.TaskDescription.GetParameter("FinishOnPreCondition");
            ITaskParameter scheduleTimeParameter = context.TaskDescription.GetParameter("ScheduleTime");

            if (idParameter != null && appParameter != null
                && idParameter is Privitix.Scheduling.Parameters.GenericParameter
                && appParameter is Privitix.Scheduling.Parameters.GenericParameter)
            {
                try
                {
                    ProfilerManager.Profile("Message", "ScheduledEventRuleTask");
                    // The rule load and every user run inside this one AutoRoundTrip scope on the
                    // default pool.
                    using (new AutoRoundTrip(Privitix.DAO.DAOFactory.PoolID.Default, null, null))
                    {
                        DAOFactory.SetSharedBatchEnabled();
                        _iEventRuleID = (int)((Privitix.Scheduling.Parameters.GenericParameter)idParameter).Value;
                        int iApplicationID = (int)((Privitix.Scheduling.Parameters.GenericParameter)appParameter).Value;

                        Privitix.Directory.Application app = new Privitix.Directory.Application();
                        // Only the ID is used later; the name is a placeholder because the
                        // application is built from a dictionary instead of being loaded.
                        app.LoadByDict(new Dictionary<string, object> {
                            { "application_id", iApplicationID },
                            { "name", "(unknown name)" }
                        });
                        // The EventRoot might have a scheduler with a apptime
                        // so we need to set the ScheduleTime to
                        // ensure correct delta is used
                        if (scheduleTimeParameter != null)
                        {
                            string scheduleTime = ((Privitix.Scheduling.Parameters.GenericParameter)scheduleTimeParameter).Value.ToString();
                            // Matching the ScheduleTime format so InvariantCulture
                            // It will be local time
                            DateTime parsedDateTime;
                            // A value that does not parse is ignored, and the rule's ScheduleTime
                            // stays as it was. This is the first rule load on this path, so a
                            // removed rule is caught before any user work.
                            if (DateTime.TryParse(scheduleTime, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsedDateTime))
                            {
                                this._EventRule.ScheduleTime = parsedDateTime;
                            }
                        }

                        // Finish on precondition
                        if (finishOnPreConditionParameter != null && ((bool)((Privitix.Scheduling.Parameters.GenericParameter)finishOnPreConditionParameter).Value) == true)
                        {
                            // One timestamp is taken, so the rule-level finish time and every
                            // user's Finish call share the same instant.
                            DateTime utcNow = this.GetUTCNow();
                            EventExpressionEvaluatorWriter writer = new EventExpressionEvaluatorWriter();
                            writer.SetFinishOnPreConditionTime(this._iEventRuleID, utcNow);
                            foreach (UserDataBag userData in this._GetUsers(userIdforSessionParameter))                                
                            {
                                try
                                {
                                    GateUser user = new GateUser();
                                    user.LoadByUserDataBag(userData);
                                    EventExpressionEvaluator.Finish(this._iEventRuleID, user, utcNow);
                                }
                                catch (Exception ex)
                                {
                                    _nlog.ErrorException(string.Format("Failed to execute scheduler for {0}", userData), ex);
                                }
                            }
                        }
                        else
                        {
                            // We don't strictly need to issue a "finish on precondition" but rather a
                            // reset on the preconditions in already running and valid EEs
                            foreach (UserDataBag userData in this._GetUsers(userIdforSessionParameter))
                            {
                                try
                                {
                                    this._EvaluateForUser(app, userData);
                                }
                                catch (Exception ex)
                                {
                                    _nlog.ErrorException(string.Format("Failed to execute scheduler for {0}", userData), ex);
                                }
                            }
                        }
                    }
                }
                catch (EventRuleNotFound ex)
                {
                    _nlog.Error("Event Rule is removed.");
                    // The description comes from the running context, so the scheduler drops
                    // exactly the task that is running.
                    context.Scheduler.RemoveTask(context.TaskDescription);
                }
                catch (Exception ex)
                {
                    _nlog.ErrorException("Error executing Event Rule Scheduler", ex);
                }
                finally
                {
                    ProfilerManager.EndProfile("Message");
                }
            }
        }

        /// <summary>
        /// Tries live device connections first and evaluates the rule directly only when no
        /// connection ran it. The whole body runs as the given user within the application's ID.
        /// </summary>
        private void _EvaluateForUser(Privitix.Directory.Application app, UserDataBag userData)
        {
            GateUser user = new GateUser();
            user.LoadByUserDataBag(userData);

            using (AuthenticationManager.SwitchUser(user, app.ID))
            {
                GateMessage message = new GateMessage(
                    userData.TrackPoint,
                    userData.GateMessageRecords.ToArray(),
                    userData.TrackPoint.UTC,
                    (int)userData.ID,
                    0,
                    0)
                { IsScheduled = true };

                GateMessageHandle messageHandle = new GateMessageHandle(message);

                // Try run with existing connection
                if (_RunRule(this._iEventRuleID, app, userData, message, messageHandle))
                {
                    ProfilerManager.Profile("Message", "Pooled");
                }
                // No device connection -> try run without device connection
                else
                {
                    // Only the user's first device goes into the fallback context; a user with no
                    // devices gets a null device.
                    Device device = null;
                    if (userData.Devices.Count > 0)
                    {
                        device = new Device();
                        device.LoadByBag(userData.Devices[0]);
                    }

                    using (AutoTransaction trans = new AutoTransaction())
                    {
                        ApplicationRuleContext appContext = new ApplicationRuleContext(app, user, null, true, false, null, device);
                        // Each changed event is saved with Update before it is turned into a bag
                        // for the EventsEvaluatedDomainEvent.
                        List<GateEventWriter> changedEvents = this._EventRule.Evaluate(appContext, message, messageHandle);

                        changedEvents.ForEach(evt => evt.Update());

                        GateEventBag[] events = changedEvents.Select(geWriter => geWriter.ToBag()).ToArray();
                        DomainEventManager.Instance.Signal(
                            this,
                            new EventsEvaluatedDomainEvent(
                                new EvaluatedEventsContext(events, message)
                            )
                        );

                        // These calls act on the cached rule that later users and executions
                        // share. Commit comes last, so an exception before it skips the commit.
                        this._EventRule.IntersessionReset(user.ID);
                        this._EventRule.Dispose();
                        this._EventRule.Reset();
                        trans.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of users to evaluate.
        /// If an user ID is provided, then the evaluation will be done for the specified user.
        /// Otherwise, the evaluation will be done for the users with an assigned UserTag.
        /// </summary>
        private List<UserDataBag> _GetUsers(ITaskParameter userIdParameter)
        {
            var users = new List<UserDataBag>();

            // A UserID parameter gives exactly that one user, whatever its device activity.
            // Without one, users come from the rule's application: all of them when the rule has
            // no tag IDs, else the members of its tags. In both of those cases only users whose
            // DeviceActivity is after DateTime.MinValue are kept.
            if (userIdParameter != null)
            {
                int userId = (int)((Privitix.Scheduling.Parameters.GenericParameter)userIdParameter).Value;
                UserDataBag userData = UserDataStore.GetInstance().GetByID(userId);
                users.Add(userData);
            }
            else
            {
                 var eventRule = this._EventRule;
                if (eventRule != null)
                {
                    if (eventRule.TagIDs.Count == 0)
                    {
                        users = UsersInAppStore.GetSingleton()
                            .Get(eventRule.ApplicationID)
                            .Select(user_id => UserDataStore.GetInstance().GetByID(user_id))
                            .Where(_user => _user.DeviceActivity > System.DateTime.MinValue)
                            .ToList();
                    }
                    else
                    {
                        // User IDs are deduplicated before lookup, so tags A {1,2} and B {2,3}
                        // yield users 1, 2 and 3, each once.
                        users = UserTagStore.GetInstance().Get(eventRule.ApplicationID, false)
                            .Where(_tag => eventRule.TagIDs.Contains(_tag.ID))
                            .SelectMany(_tag => _tag.UsersIDs)
                            .Distinct()
                            .Select(user_id => UserDataStore.GetInstance().GetByID(user_id))
                            .Where(_user => _user.DeviceActivity > System.DateTime.MinValue)
                            .ToList();
                    }
                }
            }

            return users;
        }

        /// <summary>
        /// Runs the rule on the incoming connections of the user's devices.
        /// </summary>
        /// <returns>
        /// True -> A connection has run the rule.
        /// False -> No connection has run the rule.
        /// </returns>
        private static bool _RunRule(int ruleID, Privitix.Directory.Application app, UserDataBag userData, GateMessage msg, GateMessageHandle messageHandle)
        {
            // Devices are tried in order, and for each device its incoming connections. The
            // context owner is the connection's device owner, not the user passed in.
            NmeaServiceApplication app1 = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();
            foreach (var dataBag in userData.Devices)
            {
                Device device = new Device();
                device.LoadByBag(dataBag);

                foreach (NmeaConnection conn in app1.GetIncomingConnections(device))
                {
                    ApplicationRuleContext appContext = new ApplicationRuleContext(app, conn.Device.DeviceOwner, null, true, false, null, conn.Device);
                    if (conn.RunRule(ruleID, appContext, msg, messageHandle))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This is not part of the ordinary ScheduledEventExpressionEvaluatorTask scheduled job. But may be needed to be called from a unittest.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="iID"></param>
        private void _UnitTestOnly(Privitix.Directory.Application app, int iID, EventExpressionEvaluator eval)
        {
            // Injecting eval into _evalInstance means _EventRule never queries the reader.
            // _iEventRuleID is left as it is, and that value is what _RunRule receives.
            if (DAOFactory.IsSharedBatchEnabled == false)
                DAOFactory.SetSharedBatchEnabled();

            _evalInstance = eval;

            this._EvaluateForUser(app, UserDataStore.GetInstance().GetByID(iID));
        }


        /// <summary>
        /// Returns what "now" in UTC is for this scheduler.
        /// This method may be overridden to provide a mocked "now" in unit tests.
        /// </summary>
        /// <returns>Resulting in "now" for this schedule and its tasks</returns>
        virtual protected DateTime GetUTCNow()
        {
            // Read once per finish-on-precondition run. An override changes the time written for
            // the rule and for every user.
            return DateTime.UtcNow;
        }
    }
}
