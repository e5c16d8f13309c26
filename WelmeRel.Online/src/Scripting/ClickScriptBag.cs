/*
 * Carries one click script's data as a serializable snapshot. Constructors fill private fields
 * once, and getters expose them under Serialize attributes, some with explicit names such as id,
 * publisherKind and scriptAppId. After construction, only EditorContext, PublisherIDs and
 * ScriptAppID can change. The nine-argument constructor chains to the eight-argument one. Both
 * subclasses pass an empty publisher array through it, then add either notifier event-rule fields
 * or a pipe label.
 */
using System;
using Privitix;
using Privitix.Templating;
using Privitix.Scripting;
using Privitix.ObjectEvent;
using Privitix.Serialization;
using Privitix.DAO;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// See class ClickScript.
    /// </summary>
    [Serialize]
    public class ClickScriptBag : IBORepresentation, IApplicationAwarePublisher, IPublisher
    {
        public ClickScriptBag(int iID, string strBOType, int iApplicationID, string strName, string strScript, bool bDisabled, int iScriptAppID, int[] arrPublisherIDs, string strEditorContext)
            : this(iID, strBOType, iApplicationID, strName, strScript, bDisabled, iScriptAppID, arrPublisherIDs)
        {
            // The chained constructor runs first and sets the editor context to null, so this
            // assignment must stay in the body to keep the passed value.
            m_strEditorContext = strEditorContext;
        }

        public ClickScriptBag(int iID, string strBOType, int iApplicationID, string strName, string strScript, bool bDisabled, int iScriptAppID, int[] arrPublisherIDs)
        {
            m_iID = iID;
            // Kind is derived from the BO type, so the two always agree.
            m_strKind = ClickScript.GetKindByBOType(strBOType);
            m_strBOType = strBOType;
            m_iApplicationID = iApplicationID;
            m_strName = strName;
            m_strScript = strScript;
            // A bag built with the eight-argument constructor has no editor context until the
            // setter or the nine-argument constructor supplies one.
            m_strEditorContext = null;
            m_bDisabled = bDisabled;
            // The caller's array is stored by reference, not copied, and it replaces the empty
            // default from the field initializer.
            m_arrPublisherIDs = arrPublisherIDs;
            m_iScriptAppID = iScriptAppID;
        }

        private int m_iID;
        private string m_strKind;
        private int m_iApplicationID;
        private string m_strName;
        private string m_strScript;
        private string m_strEditorContext;
        private bool m_bDisabled;
        private int m_iScriptAppID;
        private string m_strBOType;
        /// <summary>
        /// Defaults to an empty array so clients see [] when nothing was assigned.
        /// </summary>
        private int[] m_arrPublisherIDs = new int[0];

        /// <summary>
        /// Read-only and fixed by the constructor, serialized under the name id.
        /// </summary>
        [Serialize("id")]
        public int ID
        {
            get
            {
                return m_iID;
            }
        }

        /// <summary>
        /// Clients read the kind under the name publisherKind rather than Kind.
        /// </summary>
        [Serialize("publisherKind")]
        public string Kind
        {
            get
            {
                return m_strKind;
            }
        }

        [Serialize()]
        public string Script
        {
            get
            {
                return m_strScript;
            }
        }

        [Serialize()]
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        [Serialize()]
        public int ApplicationID
        {
            get
            {
                return m_iApplicationID;
            }
        }

        [Serialize()]
        public bool Disabled
        {
            get
            {
                return m_bDisabled;
            }
        }

        [Serialize()]
        public string EditorContext
        {
            get
            {
                return m_strEditorContext;
            }
            // Unlike most fields, the editor context can be replaced after construction.
            set
            {
                m_strEditorContext = value;
            }
        }
        
        [Serialize()]
        public int[] PublisherIDs
        {
            get
            {
                return m_arrPublisherIDs;
            }
            // Assigns the array reference directly, so later changes by the caller show through in
            // the bag.
            set
            {
                m_arrPublisherIDs = value;
            }
        }

        /// <summary>
        /// Serialized as scriptAppId and, unlike the other IDs, settable after construction.
        /// </summary>
        [Serialize("scriptAppId")]
        public int ScriptAppID
        {
            get
            {
                return m_iScriptAppID;
            }
            set
            {
                m_iScriptAppID = value;
            }
        }
        #region IBORepresentation members

        public string BOType
        {
            get
            {
                return m_strBOType;
            }
        }

        public string Description
        {
            get
            {
                // Always an empty string, since a click script bag carries no description.
                return "";
            }
        }

        #endregion

        #region non-persistent properties specific for repesenting click scripts
        public Type RepresentingBOType
        {
            get
            {
                // Uses typeof rather than GetType, so it yields ClickScriptBag even for a
                // NotifierClickScriptBag or PipeClickScriptBag instance.
                return typeof(ClickScriptBag);
            }
        }

        #endregion
    }

    [Serialize]
    public class NotifierClickScriptBag : ClickScriptBag
    {
        private int _eventRuleID;
        private bool _bStart;
        private bool _bEnd;

        /// <summary>
        /// iRunAsUserID is accepted but not stored, and publisher IDs are always empty for this
        /// kind.
        /// </summary>
        public NotifierClickScriptBag(int iID, string strBOType, int iApplicationID, string strName, string strScript, bool bDisabled, int iRunAsUserID, int iScriptAppID, string strEditorContext,
            int iEventRuleID, bool bStart, bool bEnd)
            : base(iID, strBOType, iApplicationID, strName, strScript, bDisabled, iScriptAppID, new int[0], strEditorContext)
        {
            // The event rule ID and start and end flags are set once here and exposed below only
            // through getters.
            _eventRuleID = iEventRuleID;
            _bStart = bStart;
            _bEnd = bEnd;
        }


        [Serialize]
        public int NotifierEventRuleID { get { return _eventRuleID; } }

        [Serialize]
        public bool NotifierStart { get { return _bStart; } }

        [Serialize]
        public bool NotifierEnd{ get { return _bEnd; } }
    }

    [Serialize]
    public class PipeClickScriptBag : ClickScriptBag
    {
        private string _strPipeLabel;

        /// <summary>
        /// iRunAsUserID is accepted but not stored here either.
        /// </summary>
        public PipeClickScriptBag(int iID, string strBOType, int iApplicationID, string strName, string strScript, bool bDisabled, int iRunAsUserID, int iScriptAppID, string strEditorContext,
            string strPipeLabel)
            : base(iID, strBOType, iApplicationID, strName, strScript, bDisabled, iScriptAppID, new int[0], strEditorContext)
        {
            // The pipe label is set once and is only readable afterwards.
            _strPipeLabel = strPipeLabel;
        }

        [Serialize]
        public string PipeLabel { get { return _strPipeLabel; } }
    }
}
