/*
 * Holds one link script's stored data as a serializable container that the scripting layer can run
 * and edit: its ID, name, source, disabled flag, tag IDs and editor context.
 */
using System;
using System.Collections.Generic;

using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Scripting;

namespace WelmeRel.Online.Link.Scripting
{
    [Serialize]
    public class LinkScriptBag : IScriptContainer
    {
        private int m_iID = 0;
        private string m_strName = null;
        private string m_strScript = null;
        private string m_strEditorContext = null;
        private bool m_bDisabled = false;
        private List<int> m_listTagIDs = null;

        /// <summary>
        /// Chains to the five-argument constructor, which sets the editor context to null, and then
        /// overwrites it with the given value.
        /// </summary>
        public LinkScriptBag(int iID, string strName, string strScript, bool bDisabled, List<int> tags, string strEditorContext)
            : this(iID, strName, strScript, bDisabled, tags)
        {
            m_strEditorContext = strEditorContext;
        }

        public LinkScriptBag(int iID, string strName, string strScript, bool bDisabled, List<int> tags)
        {
            m_iID = iID;
            m_strName = strName;
            m_strScript = strScript;
            m_strEditorContext = null;
            m_bDisabled = bDisabled;
            // The tag list is kept as given, so later changes to the caller's list show through
            // TagIDs.
            m_listTagIDs = tags;
        }

        [Serialize("id")]
        public int ID
        {
            get
            {
                return m_iID;
            }
        }

        [Serialize]
        public string Script
        {
            get
            {
                return m_strScript;
            }
            set
            {
                m_strScript = value;
            }
        }

        [Serialize]
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        /// <summary>
        /// Read-only here; a script is disabled through the script writer, as the link service does
        /// on fatal errors.
        /// </summary>
        [Serialize]
        public bool Disabled
        {
            get
            {
                return m_bDisabled;
            }
        }

        [Serialize]
        public string EditorContext
        {
            get
            {
                return m_strEditorContext;
            }
            set
            {
                m_strEditorContext = value;
            }
        }

        [Serialize]
        public List<int> TagIDs
        {
            get
            {
                return m_listTagIDs;
            }
            set
            {
                m_listTagIDs = value;
            }
        }

        #region IScriptContainer Members

        /// <summary>
        /// The key that identifies this script among editor contexts: the link script type paired
        /// with the script ID.
        /// </summary>
        public KeyValuePair<ScriptType, int> ScriptEditorContextKey
        {
            get
            {
                return new KeyValuePair<ScriptType, int>(ScriptType.Link, ID);
            }
        }

        /// <summary>
        /// Link scripts declare no output type, reported as void.
        /// </summary>
        public Type OutputType
        {
            get
            {
                return typeof(void);
            }
        }

        #endregion

        public string FriendlyName
        {
            get
            {
                // For example, name "Speed" with ID 7 gives "Speed(ID=7)".
                return Name + "(ID=" + ID + ")";
            }
        }
    }
}
