/*
 * Records state changes and updates of event writers in the Events category. Unlike the other
 * handlers, both operations receive a bare Guid. ChangeState writes an unconfirmed opened or
 * closed message, while Update loads the entry for its Guid and confirms it. The object data is
 * the writer's bag serialized to XML.
 */
using System;
using Privitix.ObjectEvent;
using WelmeRel.Terminal.UserAction;
using Privitix.Serialization;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;

namespace WelmeRel.Terminal.UserAction.Handlers
{
    [Loadable(Description = "GateEventWriter handler.", Installable = true)]
    public class GateEventWriterHandler : UserActionEventHandlerBase
    {
        #region Reflection

        public override void Register(ObjectEventManager em)
        {
            em.Subscribe(0, typeof(EventWriter), 0, this.GetType(), "ChangeState");
            em.Subscribe(0, typeof(EventWriter), 0, this.GetType(), "Update");
        }

        #endregion
        #region ObjectEvents

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            EventWriter obj = (EventWriter)sender;
            
            // set default
            writer.Category = "Events";

            if (string.Compare(strOperation, "ChangeState", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // The cast throws when arg is not a Guid; OnEvent catches and logs the exception.
                Guid guid = (Guid)arg;
                writer.Guid = guid;

                // The quoted slot shows ExpressionEvaluatorID, for example "Updated event state
                // '12' (3401): Closed".
                writer.Message = string.Format("Updated event state '{1}' ({0}): {2}", obj.LongID, obj.ExpressionEvaluatorID, obj.Closed ? "Closed": "Opened");
                writer.Confirmed = false;
            }
            else if (string.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                Guid guid = (Guid)arg;
                // Update sets no message, so whether OnEvent stores anything depends on the
                // message that LoadByGuid leaves in the writer.
                writer.LoadByGuid(guid);

                writer.Confirmed = true;
            }


            if (writer.ObjectData == null)
            {
                // Get object data
                writer.ObjectData = this.m_GetObjectData(obj);
            }
        }

        private string m_GetObjectData(EventWriter obj)
        {
            string strObjectData = this.GetObjectDataSerialize(obj.ToBag());
            return strObjectData;
        }

        #endregion
    }
}
