/*
 * Immutable record of one stored user action, as returned by the reader. It carries the same
 * fields that the writer fills (Guid, user, application, object identity and data, category,
 * message, time and confirmation), plus the row ID and the user and application names. The
 * constructor fixes every value, and the properties only read them.
 */
using System;

namespace WelmeRel.Terminal.UserAction
{
    public class UserActionBag
    {
        /// <summary>
        /// Row identifier; the bag has it, but the writer does not.
        /// </summary>
        int m_iID;
        Guid m_guid;
        int m_iUserID;
        /// <summary>
        /// User and application names accompany the IDs; the writer sets only the IDs.
        /// </summary>
        string m_strUserName;
        int m_iApplicationID;
        string m_strApplicationName;
        int m_iObjectID;
        string m_strObjectType;
        /// <summary>
        /// Either an XML serialization or a template export of the object, or null when neither
        /// could be produced.
        /// </summary>
        string m_strObjectData;
        string m_strCategory;
        string m_strMessage;
        /// <summary>
        /// For entries created through OnEvent, this time was taken with DateTime.UtcNow.
        /// </summary>
        DateTime m_dtTime;
        /// <summary>
        /// Handlers set false for removals and started operations, and true for completed or loaded
        /// entries.
        /// </summary>
        bool m_bConfirmed;

        public UserActionBag(int iID, Guid guid, int iUserID, string strUserName, int iApplicationID, string strApplicationName, int iObjectID, string strObjectType, string strObjectData, string strCategory, string strMessage, DateTime dtTime, bool bConfirmed)
        {
            this.m_iID = iID;
            this.m_guid = guid;
            this.m_iUserID = iUserID;
            this.m_strUserName = strUserName;
            this.m_iApplicationID = iApplicationID;
            this.m_strApplicationName = strApplicationName;
            this.m_iObjectID = iObjectID;
            this.m_strObjectType = strObjectType;
            this.m_strObjectData = strObjectData;
            this.m_strCategory = strCategory;
            this.m_strMessage = strMessage;
            this.m_dtTime = dtTime;
            this.m_bConfirmed = bConfirmed;
        }

        public int ID
        {
            get { return m_iID; }
        }

        public Guid Guid
        {
            get { return m_guid; }
        }

        public int UserID
        {
            get { return m_iUserID; }
        }

        public string UserName
        {
            get { return m_strUserName; }
        }

        public int ApplicationID
        {
            get { return m_iApplicationID; }
        }

        public string ApplicationName
        {
            get { return m_strApplicationName; }
        }

        public int ObjectID
        {
            get { return m_iObjectID; }
        }

        public string ObjectType
        {
            get { return m_strObjectType; }
        }

        public string ObjectData
        {
            get { return m_strObjectData; }
        }

        public string Category
        {
            get { return m_strCategory; }
        }

        public string Message
        {
            get { return m_strMessage; }
        }

        public DateTime Time
        {
            get { return m_dtTime; }
        }

        public bool Confirmed
        {
            get { return m_bConfirmed; }
        }
    }
}
