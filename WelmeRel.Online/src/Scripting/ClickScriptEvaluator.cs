/*
 * Runs click scripts in a Jint engine and decides which host objects each script kind can see. The
 * static constructor reads three step limits from site settings, and `m_GetMaxSteps` chooses one
 * of them for each run. `Initialize` registers lazy initializers per alias through
 * `ExposeToTypes`, and these read the instance fields only when a script is evaluated. `Run`
 * authorizes the call, then fills those fields from the publisher and argument before executing,
 * so the fields must be set before the engine builds the exposables. `GetEditorInfo` fills the
 * same fields with placeholder objects so that editor metadata can be built without a real event.
 */
using System;
using System.Collections.Generic;
using Jint;
using Jint.Native;
using Jint.Runtime;
using System.Security.Permissions;
using System.Security;
using Privitix.Directory;
using Privitix.Profiling;
using WelmeRel.Online.Message;
using WelmeRel.Online.Scripting;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Executes click scripts.
    /// </summary>
    public class ClickScriptEvaluator : ScriptEvaluator
    {
        /// <summary>
        /// Fallback step limits, kept when the matching site setting is absent or cannot be read;
        /// they are replaced in the static constructor, which is the only place a static readonly
        /// field may still be assigned.
        /// </summary>
        protected static readonly int MAX_STEPS_DEFAULT = 50000;
        protected static readonly int MAX_STEPS_TIMER = 5000000;
        protected static readonly int MAX_STEPS_ROUTE_MESSAGE = 50000;

        WelmeRel.Online.Directory.GateUserBag m_user;
        WelmeRel.Online.Command.Outgoing.OutgoingCmd m_command = null;
        WelmeRel.Online.Event.EventExpressionEvaluator m_rule = null;

        #region ClickScriptEvaluator
        static ClickScriptEvaluator()
        {
            // reload MAX_STEPS from db
            try
            {
                SiteSettings siteSettings = SettingsManager.GetSiteSettings();
                // Each setting is unboxed with `(int)`, so a stored value that is not a boxed int
                // throws. The catch then skips that assignment and every later one, leaving those
                // limits at their defaults.
                object value = ( (Settings)( siteSettings ) ).GetValue( "ClickScriptMaxSteps" );
                if ( value != null )
                {
                    MAX_STEPS_DEFAULT = (int)value;
                }

                value = ( (Settings)( siteSettings ) ).GetValue( "TimerClickScriptMaxSteps" );
                if ( value != null )
                {
                    MAX_STEPS_TIMER = (int)value;
                }

                value = ( (Settings)( siteSettings ) ).GetValue( "RouteMessageClickScriptMaxSteps" );

                if ( value != null )
                {
                    MAX_STEPS_ROUTE_MESSAGE = (int)value;
                }
            }
            catch ( System.Exception )
            {
                //ignore            
            }
            // The limits are logged whether or not loading succeeded, so the log shows the values
            // actually in effect.
            m_nlog.Info( "ClickScriptMaxSteps: {0}", MAX_STEPS_DEFAULT );
            m_nlog.Info( "TimerClickScriptMaxSteps: {0}", MAX_STEPS_TIMER );
            m_nlog.Info( "RouteMessageClickScriptMaxSteps: {0}", MAX_STEPS_ROUTE_MESSAGE );
            LoadExtenders<ClickScriptEvaluator>();
        }

        /// <summary>
        /// Each alias is bound to the script classes listed after it. Aliases are resolved lazily,
        /// so the lambdas read fields such as `m_user` or `m_command` at evaluation time, after
        /// `Run` has set them.
        /// </summary>
        protected override void Initialize()
        {
            // exposed to all click script types
            ExposeToTypes( "click", () => { return new ClickExposable( m_strOperation ); },
                /*to types:*/
                typeof( GeofenceClickScript ),
                typeof( CommandClickScript ),
                typeof( EditUserClickScript ),
                typeof( NotifierClickScript ) );

            // The publisher is cast with `as`, so for a geofence script it must be a `Geofence`.
            // `GetEditorInfo` supplies a `CircularGeofence` for this.
            ExposeToTypes( "geofence", () => { return new GeofenceExposable( ( m_oPublisher as WelmeRel.Online.Geofence.Geofence ).ToBag(), Engine.Global ); },
                /*to types:*/
                typeof( GeofenceClickScript ) );

            ExposeToTypes( "http", () => { return m_httpExposable; },
                /*to types:*/
                typeof( GeofenceClickScript ),
                typeof( UserRightClickMenuClickScript ),
                typeof( EditUserClickScript ),
                typeof( TimerClickScript ),
                typeof( NotifierClickScript ) );

            ExposeToTypes( "command", () => { return new CommandExposable( m_command, Engine.Global ); },
                /*to types:*/
                typeof( CommandClickScript ) );

            ExposeToTypes( "user", () => { return new GateUserExposable( m_user, Engine.Global ); },
                /*to types:*/
                typeof( UserRightClickMenuClickScript ),
                typeof( CommandClickScript ),
                typeof( NotifierClickScript ),
                typeof( RouteMessageClickScript ) );

            // Registered under the same alias as the previous call. For `EditUserClickScript` this
            // initializer answers, and for the types listed before it the lookup falls back to the
            // initializer already stored under "user". Custom fields are passed only when they
            // were preloaded, otherwise null.
            ExposeToTypes( "user", () => { return new EditUserExposable( m_UserAfterEdit.User, m_UserAfterEdit.Devices.Dev1, m_UserAfterEdit.Devices.Dev2, m_UserAfterEdit.Devices.Dev3, m_UserAfterEdit.IsCustomFieldPreloaded ? m_UserAfterEdit.CustomFields : null, Engine.Global ); },
                /*to types:*/
                typeof( EditUserClickScript ) );

            ExposeToTypes( "userUnmodified", () => { return new EditUserExposable( m_UserBeforeEdit.User, m_UserBeforeEdit.Devices.Dev1, m_UserBeforeEdit.Devices.Dev2, m_UserBeforeEdit.Devices.Dev3, m_UserBeforeEdit.IsCustomFieldPreloaded ? m_UserBeforeEdit.CustomFields : null, Engine.Global ); },
                /*to types:*/
                typeof( EditUserClickScript ) );

            ExposeToTypes( "context", () => { return new EventRuleContextExposable( m_rule, m_bIsTestRun ); },
                /*to types:*/
                typeof( NotifierClickScript ) );

            ExposeToTypes( "fields", () => { return new GateMessageRecordsExposable( _parentRecords ); },
                /*to types:*/
                typeof( RouteMessageClickScript ) );

            ExposeToTypes( "trackPoint", () => { return new TrackPointExposable( Engine.Global, _trackPoint ); },
                /*to types:*/
                typeof( RouteMessageClickScript ) );

            // The permissions are given to `Permit` before the "message" and "pipe" registrations.
            // The "message" initializer also calls `Engine.DisableSecurity()` at evaluation time.
            Permit( new System.Net.WebPermission( PermissionState.Unrestricted ),
                   new System.Net.Mail.SmtpPermission( PermissionState.Unrestricted ),
                   new SecurityPermission( SecurityPermissionFlag.Infrastructure ) );

            ExposeToTypes( "message", () =>
                            {
                                Engine.DisableSecurity();
                                return new EditableGateMessageExposable( Engine.Global, (m_oPublisher as WelmeRel.Online.Net.NmeaConnection), m_scriptLogger, m_clickScript.ApplicationID );
                            },
                /*to types:*/
                typeof( RouteMessageClickScript ) );

            ExposeToTypes( "pipe", () => { return new PipeOutExposable( ( _scriptContainer as ClickScript ).ScriptAppID ); },
                /*to types:*/
                typeof( EditUserClickScript ), typeof( UserRightClickMenuClickScript ) );

            // `_oArgData` is cast to string and parsed as JSON, so a pipe run needs a JSON text
            // argument. The editor path uses a JSON empty string for this reason.
            ExposeToTypes( "pipe", () => { return new PipeInExposable( Jint.Json.JsonConverter.Deserialize( (string)_oArgData, Engine.Global ) ); },
                /*to types:*/
                typeof( PipeClickScript ) );

            base.Initialize();
        }

        /// <summary>
        /// Wraps an initializer so that it answers only when the running click script's exact
        /// runtime type (compared with `==`, so subclasses do not match) is in `arrTypes`.
        /// Otherwise it defers to any initializer found under the same alias in
        /// `m_exposition.Exposables` when this method was called, or yields null if none was found.
        /// Example: for "user", a `CommandClickScript` misses the `EditUserClickScript` list and so
        /// gets the earlier `GateUserExposable`, while a `TimerClickScript` matches neither list
        /// and gets null.
        /// </summary>
        public void ExposeToTypes( string strAlias, ExposableInitializer paramInitializer, params Type[] arrTypes )
        {
            ExposableInitializer initializer = null;
            if ( m_exposition.Exposables.TryGetValue( strAlias, out initializer ) == false )
                initializer = null;

            Expose( strAlias, () =>
                {
                    if ( Array.FindIndex<Type>( arrTypes, x => x == ( (object)m_clickScript ).GetType() ) != -1 )
                        return paramInitializer();
                    else
                        return ( initializer == null ) ? null : initializer();
                } );
        }

        protected override void m_StartProfiling()
        {
            // Only saved scripts (ID above zero) are profiled by name; test runs use ID 0.
            if ( m_clickScript != null && m_clickScript.ID > 0 )
            {
                ProfilerManager.Profile( "ClickScript", m_clickScript.FriendlyName );
            }
        }


        protected override void m_EndProfiling()
        {
            ProfilerManager.EndProfile( "ClickScript" );
        }

        /// <summary>
        /// Uses `is`, so subclasses of the timer or route-message types also get their limits.
        /// Every other script kind gets the default limit.
        /// </summary>
        protected override int m_GetMaxSteps()
        {
            if ( m_clickScript is TimerClickScript )
                return MAX_STEPS_TIMER;
            if ( m_clickScript is RouteMessageClickScript )
                return MAX_STEPS_ROUTE_MESSAGE;

            return MAX_STEPS_DEFAULT;
        }

        /// <summary>
        /// Expects `args` as [click script class name, script app ID as a boxed int, string[] of
        /// operations]. It builds a throwaway script of that class and a matching placeholder
        /// publisher, so the registered initializers can be evaluated for editor metadata.
        /// </summary>
        public override ExposedItemInfo[] GetEditorInfo( params object[] args )
        {
            string strClickScriptClass = args[0].ToString();
            int iScriptAppID = (int)args[1];
            string[] arrOperations = (string[])args[2];

            m_clickScript = ClickScript.New( strClickScriptClass );
            m_clickScript.ScriptAppID = iScriptAppID;
            m_clickScript.ApplicationID = Session.CurrentSession.ApplicationID;
            _scriptContainer = m_clickScript;

            if ( m_clickScript is GeofenceClickScript )
            {
                m_oPublisher = new WelmeRel.Online.Geofence.CircularGeofence();
            }
            else if ( m_clickScript is UserRightClickMenuClickScript )
            {
                m_oPublisher = new GateUser();
            }
            else if ( m_clickScript is CommandClickScript )
            {
                m_oPublisher = null;
            }
            else if ( m_clickScript is EditUserClickScript )
            {
                m_oPublisher = new EditUserClickScriptPublisher();
            }
            else if ( m_clickScript is TimerClickScript )
            {
                m_oPublisher = null;
            }
            else if ( m_clickScript is NotifierClickScript )
            {
                m_oPublisher = null;
            }
            else if ( m_clickScript is RouteMessageClickScript )
            {
                GateUser oUser = new GateUser();
                oUser.LoadByID( Session.CurrentSession.UserID );
                _parentRecords = new List<GateMessageRecord>();
                // Placeholder track point at position (0,0) with zero velocity and the current UTC
                // time, so "trackPoint" can be exposed without a real message.
                _trackPoint = new Privitix.Geo.TrackPoint( new Privitix.Geo.Position( 0, 0 ), new Privitix.Geo.Velocity( 0, 0 ), DateTime.UtcNow, false );
            }
            else if ( m_clickScript is PipeClickScript )
            {
                // A two-character JSON empty string, which lets the "pipe" initializer's JSON
                // parse succeed without a real argument.
                _oArgData = "\"\"";
            }

            // The first child of the first item receives the operation list: notifier scripts take
            // the operations passed in, and all others take the script's own `Operations`. The
            // base result must therefore have at least one item with a child.
            ExposedItemInfo[] arrInfos = base.GetEditorInfo();
            if ( m_clickScript is NotifierClickScript )
                arrInfos[0].Children[0].SetOptions( arrOperations );
            else
                arrInfos[0].Children[0].SetOptions( m_clickScript.Operations );
            return arrInfos;
        }

        /// <summary>
        /// The argument shape depends on the script kind. Command scripts take an object[] of
        /// {OutgoingCmd, GateUserBag}. Route-message scripts take a record list in test runs or a
        /// `GateMessageWriter` in live runs. Pipe scripts take JSON text.
        /// </summary>
        public void Run( ClickScript subscriber, object oPublisher, string strOperation, object arg )
        {
            // A subscriber with ID 0 is treated as an unsaved script run from the editor.
            m_bIsTestRun = subscriber.ID == 0;

            // Authorization runs before any evaluator field is changed, so a refused run leaves
            // the previous state untouched.
            subscriber.AuthorizeRun( Session.CurrentSession, oPublisher, strOperation, arg );

            m_strOperation = strOperation;
            m_clickScript = subscriber;
            m_oPublisher = oPublisher;

            if ( subscriber is CommandClickScript )
            {
                object[] args = arg as object[];
                m_command = (WelmeRel.Online.Command.Outgoing.OutgoingCmd)args[0];
                m_user = (WelmeRel.Online.Directory.GateUserBag)args[1];
            }
            else if ( subscriber is UserRightClickMenuClickScript )
            {
                m_user = ( (GateUser)m_oPublisher ).ToBag();
            }
            else if ( subscriber is EditUserClickScript )
            {
                EditUserClickScriptPublisher editedUser = (EditUserClickScriptPublisher)oPublisher;
                m_UserBeforeEdit = editedUser.BeforeEdit;
                m_UserAfterEdit = editedUser.AfterEdit;
            }
            else if ( subscriber is NotifierClickScript )
            {
                m_rule = (WelmeRel.Online.Event.EventExpressionEvaluator)oPublisher;
                // The rule context's user is tried first. Any exception falls back to loading the
                // user named by a `NotificationContext` passed as `arg`.
                try {
                m_user = m_rule.RuleContext.GateUser.ToBag();
                }
                catch
                {
                    WelmeRel.Online.Notification.NotificationContext oContext = arg as WelmeRel.Online.Notification.NotificationContext;
                    GateUser user = new GateUser();
                    user.LoadByID( oContext.UserID );
                    m_user = user.ToBag();
                }
            }
            else if ( subscriber is RouteMessageClickScript )
            {
                // A test run passes a `GateUser` publisher and the records directly. A live run
                // takes the user from the `NmeaConnection` and the track point and records from
                // the `GateMessageWriter`.
                if ( m_bIsTestRun )
                {
                    m_user = ( oPublisher as GateUser ).ToBag();;
                    _trackPoint = m_user.TrackPoint;
                    _parentRecords = arg as System.Collections.Generic.List<GateMessageRecord>;
                }
                else
                {
                    m_user = ( oPublisher as WelmeRel.Online.Net.NmeaConnection ).GateUser.ToBag();
                    _trackPoint = ( arg as WelmeRel.Online.Message.GateMessageWriter ).TrackPoint;
                    _parentRecords = ( arg as WelmeRel.Online.Message.GateMessageWriter ).Records;
                }
            }
            else if ( subscriber is PipeClickScript )
            {
                _oArgData = arg;
            }

            // Executes with the fields set above. Exposables are built from them during this call.
            var x = Run( m_clickScript );

            var pipeClickScript = subscriber as PipeClickScript;
            // A pipe script's return value is handed back to its caller as JSON text through
            // `Result`.
            if ( pipeClickScript != null )
                pipeClickScript.Result = Jint.Json.JsonConverter.Serialize( x );

            // The success line is written only when the logger is an editor logger, so live runs
            // log nothing here.
            if ( m_scriptLogger is EditorScriptLogger )
                m_scriptLogger.log( "Click script " + m_clickScript.Name + " executed OK." );
        }

        /// <summary>
        /// Cache the value of the http exposable fields, if we want to collect them.
        /// This is used when running the click script from editor.
        /// </summary>
        public HttpExposable CurrentHttpState
        {
            // Returns the single `HttpExposable` that this evaluator gives to every "http" script,
            // so after a run it holds that run's HTTP state.
            get
            {
                return m_httpExposable;
            }
        }

        public string TestScriptAppState
        {
            get
            {
                // Empty string when no click script has been set yet.
                return ( m_clickScript != null ) ? m_clickScript.TestState : "";
            }
        }

        ClickScript m_clickScript = null;
        object m_oPublisher = null;
        string m_strOperation = null;

        /// <summary>
        /// Created once per evaluator and shared by every run on this instance.
        /// </summary>
        HttpExposable m_httpExposable = new HttpExposable();

        EditUserClickScriptContainer m_UserBeforeEdit = new EditUserClickScriptContainer();
        EditUserClickScriptContainer m_UserAfterEdit = new EditUserClickScriptContainer();

        IEnumerable<GateMessageRecord> _parentRecords = null;
        Privitix.Geo.TrackPoint _trackPoint = null;
        object _oArgData = null;
        #endregion ClickScriptEvaluator

        #region Extender

        /// <summary>
        /// Base for extenders, giving them read access to the evaluator's current script,
        /// publisher, operation and HTTP state.
        /// </summary>
        public abstract class Extender : Extender<ClickScriptEvaluator>
        {
            public Extender( ClickScriptEvaluator evaluator ) : base( evaluator ) { }

            protected ClickScript ClickScript { get { return Evaluator.m_clickScript; } }
            protected object Publisher { get { return Evaluator.m_oPublisher; } }
            protected string Operation { get { return Evaluator.m_strOperation; } }

            protected HttpExposable HttpExposable { get { return Evaluator.m_httpExposable; } }
        }

        #endregion Extender
    }


}
