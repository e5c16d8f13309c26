/*
 * Defines two click-script kinds. TimerClickScript runs its script on a schedule. Schedule turns a
 * local date and time into UTC and prepares either a daily or an interval trigger. Registration is
 * deferred into a closure that Update runs after the record is saved, and Update on a removed
 * script deletes the task instead. After either change, the scheduler is refreshed once the
 * transaction completes, either in-process or by a command to the service. When the task fires,
 * Execute reloads the script by ID and runs it in a session for its run-as user.
 * UserRightClickMenuClickScript has a GateUser publisher and checks that the session may access
 * that user.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Scripting;
using Privitix.ObjectEvent;
using Privitix.Directory;
using Privitix.Reflection;
using Privitix.Templating;
using Privitix.Scheduling;
using Privitix.Scheduling.Triggers;

using WelmeRel.Client;

using WelmeRel.Online.Scripting.DAO;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Timer click script
    /// </summary>
    [LoadableAttribute(Description = "Timer click script")]
    public class TimerClickScript : ClickScript, IScheduledTask
    {
        private delegate void UpdateTask();

        /// <summary>
        /// Kind.
        /// </summary>
        /// <exclude />
        public override string Kind
        {
            get
            {
                return "Timer";
            }
        }

        /// <summary>
        /// AuthorizeRun.
        /// </summary>
        /// <exclude />
        public override void AuthorizeRun(Session session, object oPublisher, string strOperation, object arg)
        {
        }

        /// <summary>
        /// No operation is supported.
        /// </summary>
        public override string[] Operations
        {
            get
            {
                return new string[0]{};
            }
        }

        /// <summary>
        /// No publisher type is supported.
        /// </summary>
        public override Type[] PublisherTypes
        {
            get
            {
                return new Type[0] {};
            }
        }

        /// <summary>
        /// Read back from the scheduler's trigger rather than stored on the script. Interval and
        /// daily triggers give their TriggerTime; any other trigger type gives the current UTC
        /// time.
        /// </summary>
        public DateTime Start
        {
            get
            {
                CronTrigger trigger = m_GetTrigger();
                IntervalTrigger interval = trigger as IntervalTrigger;
                if (interval != null)
                {
                    return interval.TriggerTime;
                }
                else
                {
                    DailyTrigger daily = trigger as DailyTrigger;
                    if (daily != null)
                    {
                        return daily.TriggerTime;
                    }
                    else
                    {
                        //Not supported yet
                        return DateTime.UtcNow;
                    }
                }

            }
        }

        public int IntervalMin
        {
            get
            {
                CronTrigger trigger = m_GetTrigger();
                IntervalTrigger interval = trigger as IntervalTrigger;
                if (interval != null)
                {
                    // Milliseconds to whole minutes with truncating division, for example 900000 /
                    // 60000 = 15. Non-interval triggers report 0, the value Schedule treats as
                    // daily.
                    return interval.Interval / (60 * 1000);
                }
                else
                {
                    //Not supported yet
                    return 0;
                }

            }
        }

        /// <summary>
        /// Looks up the trigger by the same "TimerScript_" + ID name the task is scheduled under.
        /// The direct cast throws if the stored trigger is not a CronTrigger.
        /// </summary>
        private CronTrigger m_GetTrigger()
        {
            SchedulerManager clientManager = new SchedulerManager();
            IScheduler scheduler = clientManager.GetDefaultScheduler();

            return (CronTrigger)scheduler.GetTrigger("TimerScript_" + ID);
        }

        /// <summary>
        /// Returns null; there is no test publisher.
        /// </summary>
        public override object GetTestPublisher(string strPublisherName)
        {
            return null;
        }

        /// <summary>
        /// Both strings are parsed with the session's culture. The result keeps the date part of
        /// the first, adds the hour, minute and second of the second (milliseconds are dropped),
        /// and is converted from the session's time zone to UTC. For example, time "14:30:15" adds
        /// 14 h 30 min 15 s to midnight of the parsed date.
        /// </summary>
        public void Schedule(string strDate, string strTimeOfDay, int iIntervalMin)
        {
            Privitix.Localization.Locale locale = Privitix.Directory.Session.CurrentSession.Locale;
            DateTime datetimeLocalDate = DateTime.Parse(strDate, locale.CultureInfo);
            DateTime datetimeLocalTimeOfDay = DateTime.Parse(strTimeOfDay, locale.CultureInfo);

            Privitix.Localization.TimeZone timezone = locale.TimeZone;

            DateTime datetimeLocal = datetimeLocalDate.Date.AddHours(datetimeLocalTimeOfDay.Hour).AddMinutes(datetimeLocalTimeOfDay.Minute).AddSeconds(datetimeLocalTimeOfDay.Second); 
            DateTime datetimeUtc = timezone.ToUniversalTime(datetimeLocal);

            Schedule(datetimeUtc, iIntervalMin);
        }

        private UpdateTask m_updateTask = null;

        /// <summary>
        /// An interval of 0 makes a daily trigger at dtUtc's UTC hour, minute and second. Otherwise
        /// it makes an interval trigger in milliseconds starting one interval before dtUtc; for
        /// example, 15 gives 900000 ms and a start 15 minutes before dtUtc. Nothing is registered
        /// until Update runs the closure.
        /// </summary>
        internal void Schedule(DateTime dtUtc, int iIntervalMin)
        {
            IScheduleTrigger trigger = null;
            if (iIntervalMin == 0)
            {
                trigger = new DailyTrigger(dtUtc.Hour, dtUtc.Minute, dtUtc.Second, 0, true);
            }
            else
            {
                trigger = new IntervalTrigger(iIntervalMin * 60 * 1000, dtUtc.AddMinutes(-iIntervalMin), 0, true);
            }

            // Runs at Update time, so it uses the saved ID and the Disabled value at that moment.
            // A disabled script is scheduled without a ScriptID parameter, so Execute does nothing
            // when it fires.
            m_updateTask = () =>
            {
                SchedulerManager clientManager = new SchedulerManager();
                IScheduler scheduler = clientManager.GetDefaultScheduler();

                // Only pass the ID of the click script, this is important in case the template is changed before the task is run
                Dictionary<string, ITaskParameter> parameters = new Dictionary<string, ITaskParameter>();
                if (!Disabled)
                {
                    parameters.Add("ScriptID", new Privitix.Scheduling.Parameters.GenericParameter(ID, true));
                }

                ITaskDescription task = new Privitix.Scheduling.TaskDescription("TimerScript_" + ID, "TimerScript", GetType(), parameters);

                scheduler.Schedule(task, trigger);
                // The scheduler is told to reload only after the surrounding transaction finishes.
                TransactionDoneHelper.OnTransactionDone(m_ResetScheduler);
            };
        }

        /// <summary>
        /// The ID is saved first because base.Update zeroes it on removal, and the task name still
        /// needs it. A live script re-registers only if Schedule was called on this instance; a
        /// removed one has its task deleted.
        /// </summary>
        public override void Update()
        {
            using (AutoTransaction trans = new AutoTransaction())
            {
                // If the object is removed, ID is set to 0 in base.Update()
                int _ID = ID;
                base.Update();

                if (!m_DAO.IsBaseRemoved)
                {
                    // The existing schedule is kept if Schedule was never called on this instance.
                    if (m_updateTask != null)
                    {
                        m_updateTask();
                    }
                }
                else
                {
                    SchedulerManager clientManager = new SchedulerManager();
                    IScheduler scheduler = clientManager.GetDefaultScheduler();
                    scheduler.RemoveTask(new Privitix.Scheduling.TaskDescription("TimerScript_" + _ID, "TimerScript", GetType()));

                    TransactionDoneHelper.OnTransactionDone(m_ResetScheduler);
                }

                trans.Commit();
            }
        }

        private static readonly NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Makes the running scheduler reload its tasks. Inside the service it refreshes the local
        /// default scheduler; otherwise it connects to the service as the system user and sends a
        /// scheduler command. Client-side failures are logged and not rethrown, so a failed refresh
        /// does not fail the caller.
        /// </summary>
        private static void m_ResetScheduler(Transaction transaction, bool bSuccess)
        {
            if (GateApplication.IsService)
            {
                SchedulerManager scheduler = NmeaServiceApplication.GetNmeaServiceApplicationSingleton().GetSchedulerManager();
                if (scheduler != null)
                {
                    scheduler.Refresh(SchedulerManager.DEFAULT_SCHEDULER_NAME);
                }
            }
            else
            {
                try
                {
                    WelmeRelClientCmd client = new WelmeRelClientCmd(WelmeRel.Online.Configuration.ServerCapabilities.ServiceAddress(), WelmeRel.Online.Configuration.ServerCapabilities.NmeaPort());
                    client.Connect(User.SYSTEM_USERNAME, User.SYSTEM_PWD);
                    client.CmdToServer(new Privitix.Scheduling.Command.SchedulerCmdBuilder(Privitix.Scheduling.SchedulerManager.DEFAULT_SCHEDULER_NAME));
                    client.Disconnect();
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(ex.GetType().ToString(), ex);
                }
            }
        }

        /// <summary>
        /// Called by the scheduler on this instance. Without a ScriptID parameter it does nothing.
        /// Otherwise it reloads this object from that ID, so later template changes are picked up,
        /// and if the script is not disabled it creates a session for the run-as user in the
        /// script's application and evaluates the script with no publisher, operation or argument.
        /// </summary>
        public void Execute(ITaskExecutionContext context)
        {
            Privitix.Scheduling.Parameters.GenericParameter script = context.TaskDescription.GetParameter("ScriptID") as Privitix.Scheduling.Parameters.GenericParameter;
            if (script != null)
            {
                LoadByID((int)script.Value);

                if (!Disabled)
                {
                    AuthenticationManager mgrAuth = new AuthenticationManager();
                    User user = new User();
                    user.LoadByID(RunAsUserID);

                    Session session = mgrAuth.CreateSession(user, "void", 0);
                    session.ApplicationID = ApplicationID;

                    using (AutoRoundTrip trip = new AutoRoundTrip(DAOFactory.PoolID.Default))
                    {
                        this.EvaluateScript(null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Start and IntervalMin each query the scheduler, so building the bag looks up the trigger
        /// twice.
        /// </summary>
        public override ClickScriptBag ToBag()
        {
            ScriptEditorContextManager context = new ScriptEditorContextManager();
            return new TimerClickScriptBag(
                Convert.ToInt32(ID),
                BOType,
                Convert.ToInt32(ApplicationID),
                Name,
                Script,
                Disabled,
                RunAsUserID,
                ScriptAppID,
                context.Load(this),
                Start,
                IntervalMin);
        }

        #region ITemplate members

        /// <summary>
        /// Start and IntervalMin are read from the live trigger, not from stored fields.
        /// </summary>
        public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
        {
            base.ExportObjectDataXML(writer, context);
            writer.WriteValue("Start", Start);
            writer.WriteValue("IntervalMin", IntervalMin);
        }

        /// <summary>
        /// Start is treated as UTC and goes to the internal overload. The task is registered on the
        /// next Update of this instance.
        /// </summary>
        public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
        {
            base.ImportObjectDataXML(node, context);
            DateTime start = node.ReadValue<DateTime>("Start");
            int iIntervalMin = node.ReadValue<int>("IntervalMin");

            Schedule(start, iIntervalMin);
        }

        #endregion
    }

    #region UserRightClickMenuClickScript

    /// <summary>
    /// UserRightClickMenu click script
    /// </summary>
    [LoadableAttribute(Description = "UserRightClickMenu click script")]
    public class UserRightClickMenuClickScript : ClickScript, ClickScript.IDirectlyRunnable
    {
        /// <summary>
        /// The kind is "UserRightClickMenu".
        /// <exclude />
        /// </summary>
        public override string Kind
        {
            get
            {
                return "UserRightClickMenu";
            }
        }

        /// <summary>
        /// No publisher type is supported.
        /// </summary>
        public override Type[] PublisherTypes
        {
            get
            {
                return new Type[0];
            }
        }
        /// <summary>
        /// No operation is supported.
        /// </summary>
        public override string[] Operations
        {
            get
            {
                return new string[0] { };
            }
        }

        /// <summary>
        /// AuthorizeRun.
        /// </summary>
        /// <exclude />
        public override void AuthorizeRun(Session session, object oPublisher, string strOperation, object arg)
        {
            // The publisher must be a GateUser; any other type throws on the cast before the
            // access check.
            GateUser publisher = (GateUser)oPublisher;

            AssertUserAccess(session, publisher.ID);
        }

        /// <summary>
        /// Returns the user identified by name.
        /// </summary>
        public override object GetTestPublisher(string strPublisherName)
        {
            // Test runs look the publisher up by username rather than by ID.
            GateUser user = new GateUser();
            user.LoadByUsername(strPublisherName);
            return user;
        }

        /// <summary>
        /// Returns the user identified by ID.
        /// </summary>
        /// <param name="iPublisherID">User ID</param>
        public object GetPublisherByID(int iPublisherID)
        {
            // Lets the script be run directly for a user given only by ID.
            GateUser user = new GateUser();
            user.LoadByID(iPublisherID);
            return user;
        }
    }
    #endregion
}
