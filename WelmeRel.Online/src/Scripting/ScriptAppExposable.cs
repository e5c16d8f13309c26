/*
 * Gives a script app persistent state stored as a JSON string. In a test run, state is read from
 * and written to the container's TestState. Otherwise it goes through a locked app that is looked
 * up once by script app ID and then cached. Reading deserializes the string, treating null or
 * blank as a JSON empty string. setState serializes the value, except that an Exposable supplies
 * its own ToString. toJSON returns null.
 */
using System;
using Privitix.Scripting;
using WelmeRel.Online.Event;
using Jint.Json;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	[TopEditorObject("app")]
	public class ScriptAppExposable : Exposable
	{
    	#region Member declarations
		private IAppScriptContainer _appScript;
		private bool _bIsTestRun = false;
        #endregion

		public ScriptAppExposable(IAppScriptContainer appScript, IGlobal global, bool bIsTestRun)
		{
			_appScript = appScript;
			_global = global;
			_bIsTestRun = bIsTestRun;
		}

        /// <summary>
        /// Fetched lazily by GetLockedApp. Test runs never call it, so they never look up the
        /// locked app.
        /// </summary>
        private ILockedScriptApp _syncApp = null;

        private ILockedScriptApp GetLockedApp()
        {
            if (_syncApp == null)
            {
                // The lookup uses the container's script app ID and happens at most once per
                // instance.
                _syncApp = ScriptApp.Sync.GetLockedApp(_appScript.ScriptAppID);
            }
            return _syncApp;
        }

        private IGlobal _global = null;
        [CustomEditorInputElement(EditorInputElement.TextArea)]
        [EditorDescription("Stores data between separate evaluations.\r\nNote: data is stored in JSON format, which can preserve data only as Number, String, Boolean, Array, Object or null type.",
            "Stores data between separate evaluations.\r\n\r\n<i>Running the script from the editor will not affect the real state.</i>\r\n\r\nNote: data is stored in JSON format, which can preserve data only as Number, String, Boolean, Array, Object or null type.\r\nOther types will lose type-specific information.\r\nFor example, if a Date object is saved and then retrieved from the state, it will no longer have functions like .getUTCHours() available.\r\nFor Date objects, this can be solved by recreating a Date object this way:\r\n<i>var retrievedDateString = app.state.storedDate;\r\nvar retrievedActualDate = new Date(retrievedDateString);</i>")]
        public object state
        {
            get
            {
                // The test flag is fixed at construction, so one instance always uses either the
                // test state or the real state.
                var strState = _bIsTestRun ? _appScript.TestState : GetLockedApp().State;
                if (strState == null || strState.Trim().Length == 0)
                {
                    // A null, empty or whitespace-only state becomes the JSON literal "" so that
                    // the converter gets valid input.
                    strState = "\"\"";
                }
                return (JsObject) JsonConverter.Deserialize(strState, _global);
            }
        }

        [EditorDescription("Saves value or object to state.")]
        public void setState(object valueOrObject)
        {
            string strState;
            Exposable exp = valueOrObject as Exposable;
            if (exp != null)
            {
                // An Exposable is stored as its own ToString text instead of going through the
                // converter.
                strState = exp.ToString();
            }
            else
            {
                strState = JsonConverter.Serialize(valueOrObject);
            }

            if (_bIsTestRun)
            {
                // Only the container's test copy changes. The real app state stays as it was.
                _appScript.TestState = strState;
            }
            else
            {
                GetLockedApp().State = strState;
            }
        }

        [HiddenFromEditor]
		public override string toJSON()
		{
			// The json object itself cannot be serialized to JSON
			return null;
		}
    }
}
