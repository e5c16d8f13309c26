/*
 * Base for domain events that travel through ObjectEventManager. Subclasses convert themselves to
 * and from an object-event argument, and each instance reads its publisher type and operation from
 * its ObjectEventAttribute.
 */
using System;
using Privitix.Functional.Linq;
using Privitix.ObjectEvent;

namespace Privitix.DomainEvent
{
    public abstract class DomainObjectEventBase : DomainEventBase
    {
        public abstract void FromObjectEventArg(object arg);

        public abstract object ToObjectEventArg();        

        public Type Owner
        {
            get;
            private set;
        }

        public string Operation
        {
            get;
            private set;
        }

        protected DomainObjectEventBase()
        {
            // Uses the first ObjectEventAttribute declared on the concrete type. First throws
            // InvalidOperationException when there is none, so every subclass needs one.
            var attrEvent = GetType().GetCustomAttributes(typeof(ObjectEventAttribute), false).Cast<ObjectEventAttribute>().First();
            Owner = attrEvent.PublisherType;
            Operation = attrEvent.Operation;
        }

        /// <summary>
        /// Requires a parameterless constructor, and the new instance is then filled by
        /// FromObjectEventArg.
        /// </summary>
        public static TEvent ParseObjectEventArg<TEvent>(object arg) where TEvent : DomainObjectEventBase, new()
        {
            TEvent obj = new TEvent();
            obj.FromObjectEventArg(arg);
            return obj;
        }

        /// <summary>
        /// Returns null without parsing when tEvent does not derive from DomainObjectEventBase.
        /// </summary>
        public static DomainObjectEventBase ParseObjectEventArg(Type tEvent, object arg)
        {
            DomainObjectEventBase obj = Activator.CreateInstance(tEvent) as DomainObjectEventBase;
            if (obj != null)
            {
                obj.FromObjectEventArg(arg);                
            }
            return obj;
        }
    }
}
