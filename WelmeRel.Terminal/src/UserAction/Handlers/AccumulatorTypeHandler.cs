/*
 * Turns Update and Removing events on accumulator types into user-action log entries under the
 * Accumulators category. Register subscribes this handler type to both operations, and the base
 * class calls Process with a fresh writer once a session exists. Process fills only the writer's
 * message, Guid and confirmed flag; the base class fills the remaining fields and stores the
 * entry.
 */
using System;
using Privitix.ObjectEvent;
using WelmeRel.Terminal.UserAction;
using Privitix.Serialization;
using Privitix.Reflection;
using NLog;
using WelmeRel.Online.Accumulator;

namespace WelmeRel.Terminal.UserAction.Handlers
{
    [Loadable(Description = "Accumulator type handler.", Installable = true)]
    public class AccumulatorTypeHandler : UserActionEventHandlerBase
    {
        #region Reflection

        public override void Register(ObjectEventManager em)
        {
            em.Subscribe(0, typeof(AccumulatorType), 0, this.GetType(), "Update");
            em.Subscribe(0, typeof(AccumulatorType), 0, this.GetType(), "Removing");
        }

        #endregion

        #region ObjectEvents

        public override void Process(IPublisher sender, string strOperation, object arg, UserActionWriter writer)
        {
            AccumulatorType obj = (AccumulatorType)sender;
            writer.Category = "Accumulators";

            if (string.Compare(strOperation, "Update", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Update passes an object array holding the Guid and then the new-flag; any other
                // shape throws on the casts, and OnEvent logs the exception.
                object[] args = (object[])arg;

                Guid guid = (Guid)args[0];
                bool bIsNew = (bool)args[1];

                // New
                if (bIsNew)
                {
                    writer.Message = string.Format("Added accumulator type '{1}' ({0}).", obj.ID, obj.Name);
                }
                // Update
                else
                {
                    if ( guid == Guid.Empty)
                    {
                        writer.Message = string.Format("Updated accumulator type '{1}' ({0}).", obj.ID, obj.Name);
                    }
                    else
                    {
                        // With a non-empty Guid no message is written here; the entry is loaded
                        // for that Guid and marked confirmed.
                        writer.LoadByGuid(guid);
                        writer.Confirmed = true;
                    }
                }
            }
            else if (string.Compare(strOperation, "Removing", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                // Removing passes the Guid by itself, not inside an array.
                Guid guid = (Guid)arg;
                writer.Guid = guid;

                writer.Message = string.Format("Removed accumulator type '{1}' ({0}).", obj.ID, obj.Name);
                // Overrides the confirmed default that OnEvent sets on each new writer.
                writer.Confirmed = false;
            }
        }

        #endregion
    }
}
