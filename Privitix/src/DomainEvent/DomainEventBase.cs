/*
 * Abstract root of every domain event; it carries no state or behaviour.
 */
using Privitix.Functional.Linq;
using Privitix.ObjectEvent;

namespace Privitix.DomainEvent
{
    public abstract class DomainEventBase
    {                
        protected DomainEventBase()
        {                        
        }
    }
}
