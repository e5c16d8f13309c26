/*
 * Lets a script load the latest message data of another user in the same application, edit its
 * fields and track point, and route it on. Calls must run in order. connect(userId) loads the
 * user's data and builds fresh editable field and track point wrappers. process() then routes the
 * edited data through ScriptDirect for that user and reconnects. Until connect succeeds, fields
 * and trackPoint are null.
 */
using WelmeRel.Online.Message;
using WelmeRel.Online.Scripting;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
    public class EditableGateMessageExposable : Exposable
    {        
        private IGlobal _global = null;        
        private EditableGateMessageRecordsExposable _fields = null;
        private EditableTrackPointExposable _trackPoint = null;
        private WelmeRel.Online.Net.NmeaConnection _connection = null;
        private IScriptLogger _logger = null;
        private int _iApplicationID;

        /// <summary>
        /// Set by connect and checked by process; null means no user has been connected yet.
        /// </summary>
        private Directory.Net.UserDataBag _userDataBag;

        public EditableGateMessageExposable(IGlobal global, WelmeRel.Online.Net.NmeaConnection connection, IScriptLogger logger, int iApplicationID)
        {
            _global = global;
            _connection = connection;
            _logger = logger;
            _iApplicationID = iApplicationID;
        }

        /// <summary>
        /// Null before the first connect. Each connect, including the one inside process, replaces
        /// it with a new wrapper, so a reference held by a script keeps pointing at the previous
        /// wrapper.
        /// </summary>
        [CustomEditorInputElement(EditorInputElement.None)]
        public EditableGateMessageRecordsExposable fields
        {
            get { return _fields; }        
        }     

        [CustomEditorInputElement(EditorInputElement.None)]
        public EditableTrackPointExposable trackPoint
        {
            get { return _trackPoint; }
        }

        /// <summary>
        /// Connect to and load latest data from the user with the specified id
        /// </summary>
        [EditorDescription("Connect to and load latest data from the user with the specified id")]
        public void connect(int iUserID)
        {
            // The membership check runs first, so a user outside this application is rejected
            // before any of its data is loaded.
            if (!Privitix.Directory.UsersInAppStore.GetSingleton().IsInApp(_iApplicationID, iUserID))
                throw new ScriptingException("Script can route messages only to devices of users in the same application.");

            // Get user
            _userDataBag = WelmeRel.Online.Directory.Net.UserDataStore.GetInstance().GetByID(iUserID);

            // Create exposables
            _trackPoint = new EditableTrackPointExposable(_global, _userDataBag.TrackPoint);
            _fields = new EditableGateMessageRecordsExposable(_global, _userDataBag.GateMessageRecords);
        }

        /// <summary>
        /// Process message for the connected user
        /// </summary>
        [EditorDescription("Process message for the connected user")]
        public void process()
        {
            // Enforces the call order: calling process before connect throws.
            if (_userDataBag == null)
                throw new ScriptingException("Must connect to a user first before calling process().");

            // A writer is created per call for the connected user's id. It receives the edited
            // track point, the record dictionary and the IsModified check, which lets it tell
            // which fields the script set.
            WelmeRel.Online.Net.Direct.ScriptDirect writer = new WelmeRel.Online.Net.Direct.ScriptDirect((int)_userDataBag.ID);

            // Write to connection
            writer.RouteMessage(_trackPoint.WrappedTrackPoint, _fields.WrappedRecords, _fields.IsModified);

            // Reconnecting reloads the stored data and rebuilds both wrappers, so the next edits
            // start from the refreshed state rather than from the previous edits.
            connect((int)_userDataBag.ID);
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return null;            
        }
    }
}
