using Privitix.DAO;
using Privitix.Geo;
using WelmeRel.Online.Message;
using Privitix.Validation;
using Privitix.Reflection;
using Privitix.Serialization;
using Privitix.Collections;
using WelmeRel.Online.Command;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Directory
{
    /// <summary>
    /// Contains device parameters that describe a field.
    /// </summary>
    [Serialize]
    public struct DeviceFieldProperty
    {
        /// <summary>
        /// Immutable pair: both values are set only through the constructor.
        /// </summary>
        Privitix.Message.MessageField m_MessageField;
        bool m_bSaveChangesOnly;

        public DeviceFieldProperty(Privitix.Message.MessageField msgField, bool bSaveChangesOnly)
        {
            m_MessageField = msgField;
            m_bSaveChangesOnly = bSaveChangesOnly;
        }

        /// <summary>
        /// A field whose changes only are saved (the usual case).
        /// </summary>
        public DeviceFieldProperty(Privitix.Message.MessageField msgField)
            : this(msgField, true)
        {
        }

        /// <summary>
        /// Gets the message field
        /// </summary>
        [Serialize]
        public Privitix.Message.MessageField MessageField
        {
            get { return m_MessageField; }
        }

        /// <summary>
        /// Gets if changes to the field can be saved without being sent to the server. 
        /// </summary>
        [Serialize]
        public bool SaveChangesOnly
        {
            get { return m_bSaveChangesOnly; }
        }
    }
}
