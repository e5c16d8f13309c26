using System;
using System.Collections.Generic;
using Privitix.ObjectEvent;
using Privitix.Serialization;
using Privitix.Text;

namespace Privitix.Message
{
    // Struct with no mutable fields should prevent the compiler from generating unnecessary defensive copies
    // http://msdn.microsoft.com/en-us/library/ms229059%28v=vs.110%29.aspx 
    // http://stackoverflow.com/questions/8352972/defensive-copying-of-structs-when-calling-properties
    /// <summary>
    /// Defines a single field that can be written by the message protocol.
    /// A valid field instance is valid only if it can be matched with another MessageField with the same
    /// name, but different identity (which is different in different applications databases, since it is auto generated)
    /// and description and field type match.
    /// The idea is such that two IPS protocols with different versions, will still be able to communicate
    /// by matching the sent signals, with the one stored in the database (ie the receiving end) by the name.
    /// </summary>
    [Serialize]
    public struct MessageField : ITemplateResolver, IBORepresentation, IPublisher
    {
        private string m_strName;
        private string m_strDesc;
        private string m_strUnitName;

        private string m_strNameLocalizationKey;
        private string m_strLocalizationKey; // name.trim().replace(" ", "_").toUpper() 

        private string m_strKind;

        private Type m_tFieldType;
        private int m_iNamespaceId;
        private int m_iId;
        private int m_iHashCode;

        #region Constructors

        /// <summary>
        /// A field built here has id 0. The ns argument must not be null, because its ID is read.
        /// </summary>
        public MessageField(string strName, string strDescription, MessageNamespace ns, Type type, string strUnitName)
            : this(0, ns.ID, strName, strDescription, type, strUnitName, null)
        {
        }

        /// <summary>
        /// The localisation key also serves as the name key. When it is null, the constructor below
        /// derives both keys from the name.
        /// </summary>
        public MessageField(int iId, int iNamespaceId, string strName, string strDesc, Type fieldType, string strUnitName, string strLocalizationKey)
            : this(iId, iNamespaceId, strName, strDesc, fieldType, strUnitName, strLocalizationKey, null, strLocalizationKey)
        {
        }

        /// <summary>
        /// For an accumulator, the field name is used as the name localisation key. For any other
        /// kind, the localisation key is used.
        /// </summary>
        public MessageField(int iId, int iNamespaceId, string strName, string strDesc, Type fieldType, string strUnitName, string strLocalizationKey, string strKind)
            : this(iId, iNamespaceId, strName, strDesc, fieldType, strUnitName, strLocalizationKey, strKind, strKind == "accumulator" ? strName : strLocalizationKey)
        {

        }

        public MessageField(int iId, int iNamespaceId, string strName, string strDesc, Type fieldType, string strUnitName, string strLocalizationKey, string strKind, string strNameLocalizationKey)
        {
            m_iId = iId;
            m_iNamespaceId = iNamespaceId;
            m_strName = strName;
            m_strDesc = strDesc;
            m_tFieldType = fieldType;
            m_strUnitName = strUnitName;
            m_strNameLocalizationKey = strNameLocalizationKey;
            m_strLocalizationKey = strLocalizationKey;
            m_strKind = strKind;

            // The hash uses only the name and the namespace id. Equals compares these two values, so
            // two fields with different ids, types or descriptions count as equal.
            m_iHashCode = (m_strName + m_iNamespaceId).GetHashCode();

            if (m_strLocalizationKey == null && strName != null)
            {
                // A missing localisation key is built from the name. For example, " Engine temp "
                // becomes "SIGNAL_ENGINE_TEMP". A null name leaves the key null.
                m_strLocalizationKey = "SIGNAL_" + strName.Trim().ToUpper().Replace(" ", "_");
            }

            if (m_strNameLocalizationKey == null && strName != null)
            {
                // A missing name key falls back to the raw, untrimmed name.
                m_strNameLocalizationKey = strName;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The id for this primitive in whatever database it is stored in.
        /// </summary>
        [Serialize(Name = "id")]
        public int ID
        {
            get
            {
                return m_iId;
            }
        }

        /// <summary>
        /// Gets the name of the field
        /// </summary>
        [Serialize]
        public string Name
        {
            get
            {
                return m_strName;
            }
        }

        /// <summary>
        /// Gets the description of the field
        /// </summary>
        [Serialize]
        public string Description
        {
            get
            {
                return m_strDesc;
            }
        }

        [Serialize]
        public int NamespaceId
        {
            get
            {
                return m_iNamespaceId;
            }
        }

        /// <summary>
        /// Gets the field type of the field.
        /// </summary>
        [Serialize]
        public Type FieldType
        {
            get
            {
                return m_tFieldType;
            }
        }

        [Serialize]
        public string UnitName
        {
            get
            {
                return m_strUnitName;
            }
        }

        [Serialize]
        public string NameLocaleKey
        {
            get
            {
                return m_strNameLocalizationKey;
            }
        }

        [Serialize]
        public string LocaleKey
        {
            get
            {
                return m_strLocalizationKey;
            }
        }

        [Serialize]
        public string Kind
        {
            get
            {
                return m_strKind;
            }
        }

        #endregion

        #region Overriden methods

        /// <summary>
        /// Provides a simple name describing the underlying class.
        /// </summary>
        /// <returns>Name of the class.</returns>
        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            // An object that is not a MessageField, including null, is never equal to this field.
            return obj is MessageField && ((MessageField)obj).m_iNamespaceId == m_iNamespaceId && string.Equals(((MessageField)obj).m_strName, m_strName);
        }

        public override int GetHashCode()
        {
            return m_iHashCode;
        }

        #endregion

        #region ITemplateResolver Members

        /// <summary>
        /// Resolves the variable of the signal in the specified parser.
        /// </summary>
        /// <param name="p">The parser to resolve the variables in.</param>
        /// <param name="strVariable">The variable to resolve</param>
        public TemplateVariable Resolve(TemplateParser p, string strVariable)
        {
            // Any variable that is not listed below resolves to an empty string.
            TemplateVariable tVar = new TemplateVariable(strVariable, string.Empty, typeof(string));

            switch (strVariable)
            {
                case "MESSAGE_FIELD_LOCALIZATION_KEY":
                    tVar = new TemplateVariable(strVariable, NameLocaleKey, typeof(string));
                    break;
                case "MESSAGE_FIELD_NAME":
                    tVar = new TemplateVariable(strVariable, Name, typeof(string));
                    break;
                default:
                    tVar = new TemplateVariable(strVariable, string.Empty, typeof(string));
                    break;
            }

            return tVar;
        }

        /// <summary>
        /// Returns a list of supported variables to some consumer of this class.
        /// </summary>
        public List<TemplateVariable> SupportedVariables
        {
            get
            {
                return new List<TemplateVariable>(new TemplateVariable[] {
                    new TemplateVariable("MESSAGE_FIELD_LOCALIZATION_KEY", string.Empty, typeof(string)),
                    new TemplateVariable("MESSAGE_FIELD_NAME", string.Empty, typeof(string))
                    });
            }
        }

        #endregion

        #region IBORepresenatation Members

        /// <summary>
        /// Gets the wrapper class that can be used to update this object in the database
        /// </summary>
        public Type RepresentingBOType
        {
            get { return typeof(MessageFieldWraperWriter); }
        }

        #endregion
    }
}
