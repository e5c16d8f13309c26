/*
 * Holds what notifiers receive about a triggering event: the template resolver, the acting user,
 * the device, the gate message and the event writer. All values are set once in the constructor
 * and exposed read-only.
 */
using System;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using Privitix.Text;

namespace WelmeRel.Online.Notification
{
    public class NotificationContext
    {
        public NotificationContext(ITemplateResolver templateResolver,
            int iUserID, int iDeviceID, GateMessage gateMessage, GateEventWriter lstEvents)
        {
            m_templateResolver = templateResolver;
            m_iUserID = iUserID;
            m_iDeviceID = iDeviceID;
            m_gateMessage = gateMessage;
            m_lstEvents = lstEvents;
        }

        /// <summary>
        /// This is an explicit cast. A null resolver gives null, and a resolver of any other type
        /// throws InvalidCastException. CommandNotifier and the signal notifiers rely on this
        /// property.
        /// </summary>
        public EventExpressionEvaluator Evaluator
        {
            get { return (EventExpressionEvaluator)m_templateResolver; }
        }

        public ITemplateResolver TemplateResolver
        {
            get { return m_templateResolver; }
        }

        public int UserID
        {
            get { return m_iUserID; }
        }

        /// <summary>
        /// Returns the same value as UserID.
        /// </summary>
        [Obsolete("use UserID")]
        public int Sender
        {
            get { return m_iUserID; }
        }

        public int DeviceID
        {
            get { return m_iDeviceID; }
        }

        public GateMessage GateMessage
        {
            get { return m_gateMessage; }
        }


        public GateEventWriter Events
        {
            get { return m_lstEvents; }
        }

        private ITemplateResolver m_templateResolver = null;
        private int m_iUserID = 0;
        private int m_iDeviceID = 0;
        private GateMessage m_gateMessage = null;
        private GateEventWriter m_lstEvents = null;
        private string m_strNote = null;
    }
}
