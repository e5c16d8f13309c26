/*
 * Identifies one application by its ID as an event publisher, and offers DELETED as an event name.
 */
using System;
using Privitix.ObjectEvent;

namespace WelmeRel.Online.Directory
{
    public class GateApplicationEventPublisher : IPublisher
    {
        public static readonly String DELETED = "Deleted";

        private Int32 m_ApplicationID;

        public GateApplicationEventPublisher(Int32 iApplicationID)
        {
            m_ApplicationID = iApplicationID;
        }

        public int ID
        {
            get { return m_ApplicationID; }
        }

        public override string ToString()
        {
            // Gives the full type name followed by the ID, so ID 7 ends with "ApplicationID: 7".
            return String.Format("{0} ApplicationID: {1}", GetType(), m_ApplicationID);
        }
    }
}
