/*
 * Holds one web service script record: its id, name, owning application id, script text, enabled
 * flag and owning script app id, with the public properties marked for serialization. Most fields
 * are fixed at construction; only the script text (through the explicit IScriptContainer.Script
 * setter), the editor context and TestState can change later. The ScriptApp property loads the
 * owning script app on first read and keeps it for the bag's lifetime.
 */
using System;
using System.Collections.Generic;
using Privitix.Serialization;
using Privitix.Scripting;
using WelmeRel.Online.Scripting;

namespace WelmeRel.WebServiceScript
{
    [Serialize]
    public class WebServiceScriptBag : IAppScriptContainer, IScriptContainer
    {
        private readonly int m_iID;
        private readonly string m_strName;
        private readonly int m_iApplicationID;
        private string m_strScript;
        private readonly bool m_bEnabled;
        private string m_strEditorContext;
        private int _iScriptAppID;

        public WebServiceScriptBag(int iID, string strName, int iApplicationID, string strScript, bool bEnabled, int iScriptAppID)
        {
            m_iID = iID;
            m_strName = strName;
            m_iApplicationID = iApplicationID;
            m_strScript = strScript;
            m_bEnabled = bEnabled;
            m_strEditorContext = null;
            _iScriptAppID = iScriptAppID;
        }

        [Serialize("id")]
        public int ID
        {
            get { return m_iID; }
        }

        [Serialize]
        public string Name
        {
            get { return m_strName; }
        }

        [Serialize]
        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        [Serialize]
        public string Script
        {
            get { return m_strScript; }
        }

        [Serialize]
        public bool Enabled
        {
            get { return m_bEnabled; }
        }

        [Serialize]
        public string ScriptEditorContext
        {
            get { return m_strEditorContext; }
            set { m_strEditorContext = value; }
        }

        /// <summary>
        /// Keys the editor context by script type and record id, so every bag with ID 0, such as
        /// the evaluator's editor placeholder, shares one key.
        /// </summary>
        public KeyValuePair<ScriptType, int> ScriptEditorContextKey
        {
            get { return new KeyValuePair<ScriptType, int>(ScriptType.WebService, ID); }
        }

        /// <summary>
        /// Joins name and application id, e.g. name "orders" in application 12 gives "orders@12";
        /// the evaluator uses it to label profiling runs.
        /// </summary>
        public string FriendlyName
        {
            get { return Name + "@" + ApplicationID; }
        }

        /// <summary>
        /// The explicit implementation is the only way to replace the script text; the public
        /// Script property stays read-only.
        /// </summary>
        string IScriptContainer.Script
        {
            get { return m_strScript; }
            set { m_strScript = value; }
        }

        /// <summary>
        /// Web service scripts declare no return value type.
        /// </summary>
        public Type OutputType
        {
            get { return typeof(void); }
        }

        [Serialize]
        public int ScriptAppID
        {
            get { return _iScriptAppID; }
        }

        public string TestState { get; set; }
        
        private ScriptApp _app = null;
        public ScriptApp ScriptApp
        {
            get
            {
                // The app is loaded on the first read only and reused afterwards, so later changes
                // to the stored app are not seen through this bag.
                if (_app == null)
                {
                    _app = new ScriptApp();
                    _app.LoadByID(ScriptAppID);
                }
                return _app;
            }
        }
    }
}
