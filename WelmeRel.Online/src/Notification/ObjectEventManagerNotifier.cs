/*
 * Notifiers without a UI that forward an evaluator's start or end to ObjectEventManager under an
 * operation name. SignalStartNotifier signals "Start" from Notify, and SignalEndNotifier signals
 * "End" from NotifyEnd, regardless of Mode. Static helpers attach, detect and remove such
 * notifiers on an evaluator. Each helper reloads the evaluator by ID through
 * EventExpressionEvaluatorWriter before changing its notifiers and saving.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Notification.DAO;
using Privitix.DAO;
using Privitix.Message.DAO;
using Privitix.ObjectEvent;
using Privitix.ObjectEvent.DAO;
using WelmeRel.Online.Message;
using Privitix.Text;
using Privitix.Reflection;
using WelmeRel.Online.Event;
using Privitix.Collections;
using Privitix.Templating;

namespace WelmeRel.Online.Notification
{
    [BaseType(Description = "Notifies to Object Event Manager")]
    public abstract class ObjectEventManagerNotifier : Notifier
    {
        public abstract string Operation { get; }

        public override bool SupportUI
        {
            get { return false; }
        }

        public override string VirtualASCXFilePath
        {
            get { throw new NotSupportedException("Does not support UI"); }
        }

        public override List<TemplateVariable> VariableDependencies
        {
            get { return new List<TemplateVariable>(); }
        }

        /// <summary>
        /// Returns false for a null evaluator. Because of the "is" test, a subclass of T also
        /// counts.
        /// </summary>
        public static bool Exists<T>(EventExpressionEvaluator eee) where T : ObjectEventManagerNotifier
        {
            if (eee != null)
            {
                foreach (Notifier notifier in eee.Notifiers)
                {
                    if (notifier is T)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Exists is not consulted here, so a second call adds a second notifier.
        /// </summary>
        public static T AppendTo<T>(EventExpressionEvaluator eee) where T : ObjectEventManagerNotifier, new()
        {
            T notifier = new T();
            EventExpressionEvaluatorWriter eew = new EventExpressionEvaluatorWriter();
            eew.LoadByID(eee.ID);
            eew.Notifiers.Add(notifier);
            eew.Update();
            return notifier;
        }

        /// <summary>
        /// Acts only when no subscribers remain for this evaluator's type, ID, operation and
        /// application. A T is created just to read its Operation.
        /// </summary>
        public static void Cleanup<T>(EventExpressionEvaluator eee) where T : ObjectEventManagerNotifier, new()
        {
            ObjectEventReaderDAO reader = new ObjectEventReaderDAO();
            if ((reader.GetSubscribers(eee.GetType(), eee.ID, new T().Operation, eee.ApplicationID)).IsEmpty())
            {
                EventExpressionEvaluatorWriter eew = new EventExpressionEvaluatorWriter();
                eew.LoadByID(eee.ID);
                // Removes only the first notifier of type T, and Update runs even when none is
                // found.
                int notifierIndex = new List<Notifier>(eew.Notifiers).FindIndex(delegate(Notifier x) { return x is T; });
                if (notifierIndex >= 0)
                {
                    eew.Notifiers.RemoveAt(notifierIndex);
                }
                eew.Update();
            }            
        }

        protected void Signal(NotificationContext context)
        {
            ObjectEventManager oem = new ObjectEventManager();
            // Passes context.Evaluator, so the context must carry an EventExpressionEvaluator as
            // its resolver.
            oem.Signal(context.Evaluator, Operation, context);
        }
    }

    [Loadable(Description = "Signals when event starts", Installable = true)]
    public class SignalStartNotifier : ObjectEventManagerNotifier
    {
        /// <summary>
        /// Limits this notifier to one instance, where the base allows any number (-1).
        /// </summary>
        public override int InstancesAllowed
        {
            get { return 1; }
        }

        public override string NotifierTypeName
        {
            get { return "Signal Start Notifier"; }
        }

        public override string Operation
        {
            get { return "Start"; }
        }

        public override void Notify(NotificationContext context)
        {
            Signal(context);
        }
    }

    [Loadable(Description = "Signals when event ends", Installable=true)]
    public class SignalEndNotifier : ObjectEventManagerNotifier
    {
        public override int InstancesAllowed
        {
            get { return 1; }
        }

        public override string NotifierTypeName
        {
            get { return "Signal End Notifier"; }
        }

        public override string Operation
        {
            get { return "End"; }
        }

        /// <summary>
        /// Left empty so that event starts send no signal; signalling happens only in NotifyEnd.
        /// </summary>
        public override void Notify(NotificationContext context)
        {
        }

        public override void NotifyEnd(NotificationContext context)
        {
            Signal(context);
        }
    }
}
