/*
 * Runs event scripts against a single gate message and returns their boolean result. `Initialize`
 * registers lazy exposables that read the current message, user, application and day flags from
 * instance fields. `Run` fills those fields from the live evaluation context before executing.
 * `TestRun` fills them from arguments instead, resolves the driver–vehicle pairing, and preloads
 * the report by replaying that day's stored messages up to the tested one. The step limit is
 * static and shared by every instance, loaded from site settings in the static constructor and
 * reloadable through `ReloadMaxStepsSetting`.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using WelmeRel.Online.Message;
using WelmeRel.Online.Event;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Debugger;
using Jint.Delegates;
using Privitix.Profiling;
using WelmeRel.Online.Geofence;
using WelmeRel.Online.DriverID;
using WelmeRel.Tracks;
using WelmeRel.Online.PostProcessing;
using Privitix.DAO;
using Privitix.Directory;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Executes event scripts.
    /// </summary>
    public class EventScriptEvaluator : ScriptEvaluator
    {
        #region EventScriptEvaluator

        /// <summary>
        /// Default step limit, replaced by the "EventScriptMaxSteps" site setting when that can be
        /// read as an int.
        /// </summary>
        protected static int MAX_STEPS = 200;
        private ScriptExpression m_currentScriptExpression = null;
        /// <summary>
        /// Empty placeholder message, so the "trackPoint" and "fields" exposables have an object to
        /// read before the first run.
        /// </summary>
        private GateMessage m_currentMessage = new GateMessage( new Privitix.Geo.TrackPoint(), null, DateTime.MinValue, -1, -1 );
        private StateExposable m_state = null;
        private GateUser m_user = null;
        private GateUser m_childUser = null;
        private int m_iApplicationID = 0;
        private string m_strTestState = null;
        private ReportExposable m_report = null;
        private int m_iTrackInfoID = 0;
        private bool m_bLive = false;

        private bool m_bFirstInDay = false;
        private bool m_bLastInDay = false;
        private bool m_bFirstValidInDay = false;
        private bool m_bLastValidInDay = false;
        private IExposedDistance m_distance;

        public string TestState
        {
            get
            {
                // Null until the "context" exposable has been built, which sets `m_state`.
                return m_state != null ? Jint.Json.JsonConverter.Serialize( m_state.state ) : null;
            }
        }

        public double TestDistance
        {
            get
            {
                // Zero when no distance source has been set.
                return m_distance != null ? m_distance.CurrentDistance : 0;
            }
        }

        public void UpdateTrackInfo()
        {
        }

        /// <summary>
        /// Public so the limit can be reloaded after settings change. A failed read or unbox is
        /// ignored and keeps the current value.
        /// </summary>
        public static void ReloadMaxStepsSetting()
        {
            // reload MAX_STEPS from db
            try
            {
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();
                object value = ((Settings)(siteSettings)).GetValue("EventScriptMaxSteps");
                if (value != null)
                {
                    MAX_STEPS = (int)value;
                }
            }
            catch (System.Exception)
            {
                //ignore            
            }
            m_nlog.Info("EventScriptMaxSteps: {0}", MAX_STEPS);
        }
        static EventScriptEvaluator()
        {
            ReloadMaxStepsSetting();

            LoadExtenders<EventScriptEvaluator>();
        }
        #endregion EventScriptEvaluator

        #region OverRide Methods


        protected override void Initialize()
        {
            m_report = new ReportExposable();

            Expose( "trackPoint", () => { return new TrackPointExposable( Engine.Global, m_currentMessage.TrackPoint ); });

            Expose( "session", () => { return new SessionExposable( m_user, m_childUser, Engine.Global, m_iApplicationID ); } );

            Expose( "context", () =>
            {
                // Each evaluation creates a new state object and keeps it in `m_state`, so
                // `TestState` reflects the most recent run.
                m_state = new StateExposable( m_currentScriptExpression, Engine.Global, m_bIsTestRun, m_strTestState );
                return m_state;
            });

            Expose( "geocoding", () => { return new GeocodingExposable( m_iApplicationID ); } );

            Expose( "geofence", () => { return new GeofenceCacheExposable( Engine.Global, m_iApplicationID, false ); } );

            Expose( "fields", () => { return new GateMessageRecordsExposable( m_currentMessage.Records ); });

            Expose( "report", () =>
            {
                // Live runs load the report from the current fields here. Test runs skip this
                // because `TestRun` has already loaded `m_report`.
                if ( m_bIsTestRun == false )
                {
                    m_report.Load( m_bLive, m_user, m_currentMessage, m_iTrackInfoID, m_bFirstInDay, m_bLastInDay, m_bFirstValidInDay, m_bLastValidInDay, Engine.Global, m_currentScriptExpression, m_distance );
                }
                return m_report;
            });

            Expose( "format", new FunctionInitializer( () => { return new Jint.Delegates.Func<object, string, bool, string>( ScriptMethodsFacade.format ); } ) );

            Expose( "stopwatch", () => { return new StopwatchExposable( m_currentScriptExpression, m_currentMessage.TrackPoint, m_bIsTestRun ); } );
     
            base.Initialize();
        }

        protected override void m_StartProfiling()
        {
            ProfilerManager.Profile( "EventScript", m_currentScriptExpression.FriendlyName );
        }
        protected override void m_EndProfiling()
        {
            ProfilerManager.EndProfile( "EventScript" );
        }

        protected override int m_GetMaxSteps()
        {
            return MAX_STEPS;
        }

        #endregion OverRide Methods


        #region Public Methods

        /// <summary>
        /// Copies the message, users, application, live flag, day-boundary flags and distance from
        /// the context into fields before running.
        /// </summary>
        public bool Run( Online.Message.GateMessage message, IEventExpressionEvaluationContext context, ScriptExpression se )
        {
            m_currentScriptExpression = se;
            m_currentMessage = message;
            m_user = context.User;
            m_childUser = context.ChildUser;
            m_iApplicationID = context.Evaluator.ApplicationID;
            m_iTrackInfoID = message.TrackInfoID;
            m_bLive = context.Evaluator.RuleContext.LiveMessage;

            m_bFirstInDay = context.FirstInDay;
            m_bLastInDay = context.LastInDay;
            m_bFirstValidInDay = context.FirstValidInDay;
            m_bLastValidInDay = context.LastValidInDay;
            m_distance = context.Distance;

            var result = Run( se );
            // A null result counts as false. Any other value must be a boxed bool, or the cast
            // throws.
            if ( result != null )
                return (bool)result;
            return false;
        }

        public bool TestRun( GateMessage message, ScriptExpression se, string strTestState, int iApplicationID, GateUser user )
        {
            // Runs the test with a test distance of zero.
            return TestRun( message, se, strTestState, iApplicationID, user, 0d );            
        }

        public bool TestRun( GateMessage message, ScriptExpression se, string strTestState, int iApplicationID, GateUser user,  double dTestDistance )
        {            
            // Test runs use their own engine rather than the shared one.
            m_bUseSharedEngine = false;

            // When no message is given, a placeholder at (0,0) stamped now is built for `user.ID`,
            // so `user` must then be non-null.
            if ( message == null )
                message = new GateMessage( new TrackPoint( new Position( 0, 0 ), new Velocity( 0d, 0d ), DateTime.UtcNow ), new GateMessageRecord[0], DateTime.UtcNow, user.ID, 0 );

            m_currentMessage = message;
            m_bIsTestRun = true;
            m_strTestState = strTestState;
            m_user = user;
            m_currentScriptExpression = se;
            m_distance = new TestDistance();
            m_distance.CurrentDistance = dTestDistance;

            bool bContainsDay = false;

            // For a non-driver user, the current driver becomes the child user. For a driver, the
            // parent user from the driver status record becomes the child user. If that lookup
            // fails, only a warning is logged.
            if ( user != null )
            {
                if ( user.IsDriver == false )
                {
                    DriverIDStatusCache oCache = new DriverIDStatusCache();
                    DriverIDStatusBag status = oCache.GetCurrentDriver( user.ID );

                    if ( status != null )
                    {
                        m_childUser = status.ChildUser;
                    }
                }
                else
                {
                    try
                    {
                        DriverIDStatusWriter oCache = new DriverIDStatusWriter();
                        oCache.LoadByChildUserID( user.ID );
                        m_childUser = new GateUser();
                        m_childUser.LoadByID( oCache.ParentUserID );
                    }
                    catch ( Exception )
                    {
                        m_scriptLogger.log( "Warning: no vehicle was found for driver '" + user.Username + "' (this will never be the case in a real run)." );
                    }
                }

                // History is replayed only for users stored in the database, that is, with a
                // positive ID.
                if ( user.ID > 0 )
                {
                    // get messages (only if user is saved to db)

                    DateTime dtStart = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToLocalTime( message.TrackPoint.UTC );
                    // Midnight is taken in the session's local time zone and converted back to
                    // UTC. Example: a message at 01:30 UTC in a UTC+2 zone is 03:30 local, so the
                    // window starts at 22:00 UTC of the previous day and runs for 24 hours.
                    dtStart = dtStart.Date;
                    DateTime dtFrom = Privitix.Directory.Session.CurrentSession.Locale.TimeZone.ToUniversalTime( dtStart );

                    FatFreakReader oReader = new FatFreakReader();
                    List<TrackInfoBag> tracks = new List<TrackInfoBag>( oReader.GetTrackInfoByUser( new int[] { user.ID }, dtFrom, dtFrom.AddDays( 1 ) ) );
                    List<GateMessage> messages = new List<GateMessage>();

                    for ( int t = 0; t < tracks.Count; t++ )
                    {
                        // After the loop this holds the ID of the last track read.
                        m_iTrackInfoID = tracks[t].ID;
                        messages.AddRange( oReader.GetGateMessageByTrackInfo( m_iTrackInfoID, System.DateTime.MinValue, System.DateTime.MaxValue, false ) );
                    }

                    int firstMessageIndex = 0;
                    // The first and last flags refer to the whole day's messages, not only those
                    // replayed below.
                    int lastMessageIndex = messages.Count > 0 ? messages.Count - 1 : 0;

                    // `FindIndex` returns -1 when no valid point exists, so no message is then
                    // flagged as first or last valid.
                    int firstValidMessageIndex = messages.FindIndex( x => x.TrackPoint.Valid == true );
                    int lastValidMessageIndex = messages.FindLastIndex( x => x.TrackPoint.Valid == true );

                    for ( int m = 0; m < messages.Count; m++ )
                    {
                        // Replay stops at the first message later than the tested one, so messages
                        // are expected in time order.
                        if ( messages[m].TrackPoint.UTC > message.TrackPoint.UTC )
                            break;
                        m_report.Load( false, user, messages[m], messages[m].TrackInfoID, m == firstMessageIndex, m == lastMessageIndex,
                            m == firstValidMessageIndex, m == lastValidMessageIndex, Engine.Global, m_currentScriptExpression, m_distance );
                        bContainsDay = true;
                    }
                }
            }

            // If nothing was replayed (unsaved user, empty day, or no earlier message), the report
            // is loaded once from the tested message with every day flag false.
            if ( bContainsDay == false )
            {
                m_report.Load( false, user, m_currentMessage, 0, false, false, false, false, Engine.Global, m_currentScriptExpression, m_distance );
            }

            // Set only here, just before the run, so the report loading above does not use this
            // value.
            m_iApplicationID = iApplicationID;
            var result = Run( se );
            if ( result != null )
                return (bool)result;
            return false;
        }

        #endregion Public Methods

        #region Extender
        /// <summary>
        /// Base for extenders, giving read access to the evaluator's current expression, message,
        /// state, users and application ID.
        /// </summary>
        public abstract class Extender : Extender<EventScriptEvaluator>
        {
            public Extender( EventScriptEvaluator evaluator ) : base( evaluator ) { }

            protected ScriptExpression CurrentScriptExpression { get { return Evaluator.m_currentScriptExpression; } }
            protected GateMessage CurrentMessage { get { return Evaluator.m_currentMessage; } }
            protected StateExposable State { get { return Evaluator.m_state; } }
            protected GateUser User { get { return Evaluator.m_user; } }
            protected GateUser ChildUser { get { return Evaluator.m_childUser; } }
            protected int ApplicationID { get { return Evaluator.m_iApplicationID; } }
        }
        #endregion Extender
    }
}
