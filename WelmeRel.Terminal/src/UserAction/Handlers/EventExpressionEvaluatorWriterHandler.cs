/*
 * Records additions, updates and removals of event rules in the Events category. A new rule, or an
 * update without a Guid, gets a fresh message; an update with a Guid loads and confirms the stored
 * entry; a removal is written unconfirmed. For object data, the rule is exported through the
 * template exporter together with its expressions and notifiers, so the entry holds the whole rule
 * set in one document.
 */
using System;
using System.Collections.Generic;
using Privitix.ObjectEvent;
using WelmeRel.Terminal.UserAction;
using Privitix.Serialization;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Event;
using WelmeRel.Online.Notification;

namespace WelmeRel.Terminal.UserAction.Handlers
{
    [Loadable(Description = "EventExpressionEvaluatorWriter handler.", Installable = true)]
    public class EventExpressionEvaluatorWriterHandler : UserActionEventHandlerBase
    {
        #region Reflection

        public override void Register(ObjectEventManager em)
        {
            em.Subscribe(0, typeof(EventExpressionEvaluatorWriter), 0, this.GetType(), "Update");
            em.Subscribe(0, typeof(EventExpressionEvaluatorWriter), 0, this.GetType(), "Removing");
        }

        #endregion
        #region ObjectEvents
        
        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
                EventExpressionEvaluatorWriter obj = (EventExpressionEvaluatorWriter)sender;

                // set default
                writer.Category = "Events";

                if (string.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // An array of the Guid and then the new-flag; the casts throw on any other
                    // shape, and OnEvent logs the exception.
                    object[] args = (object[])arg;

                    Guid guid = (Guid)args[0];
                    bool bIsNew = (bool)args[1];

                    // New
                    if (bIsNew)
                    {
                        writer.Message = string.Format("Added event rule '{1}' ({0}).", obj.ID, obj.Name);
                    }
                    // Update
                    else
                    {
                        if (guid == Guid.Empty)
                        {
                            writer.Message = string.Format("Updated event rule '{1}' ({0}).", obj.ID, obj.Name);
                        }
                        else
                        {
                            writer.LoadByGuid(guid);
                            writer.Confirmed = true;
                        }
                    }
                }
                else if (string.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // A removal passes a bare Guid, and the entry is written unconfirmed.
                    Guid guid = (Guid)arg;
                    writer.Guid = guid;

                    writer.Message = string.Format("Removed event rule '{1}' ({0}).", obj.ID, obj.Name);
                    writer.Confirmed = false;
                }

            // Skipped when a loaded entry already has object data.
            if (writer.ObjectData == null)
            {
                // Get object data
                writer.ObjectData = this.m_GetObjectData(obj);
            }
        }

        /// <summary>
        /// The items are added as the rule first, then each expression, then each notifier, and the
        /// exporter receives them in that order.
        /// </summary>
        private string m_GetObjectData(EventExpressionEvaluatorWriter obj)
        {
            // Use ITemplate
            List<Privitix.DAO.BOItem> lstItems = new List<Privitix.DAO.BOItem>();
            lstItems.Add(obj);

            // An empty Expressions or Notifiers collection simply adds nothing; the rule item
            // still exports on its own.
            foreach (EventExpression expression in obj.Expressions)
            {
                lstItems.Add(expression);
            }

            foreach (Notifier notifier in obj.Notifiers)
            {
                lstItems.Add(notifier);
            }

            string strObjectData = this.GetObjectDataITemplate(lstItems);
            return strObjectData;
        }
        #endregion
    }
}
