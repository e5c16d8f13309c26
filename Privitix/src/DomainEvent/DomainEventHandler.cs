using System;
using Privitix.ObjectEvent;

namespace Privitix.DomainEvent
{
    /// <summary>
    /// Delegate template for handling of Domain Events.
    /// Create a delegate based on this template in your locator assembly
    /// </summary>
    public delegate void DomainEventHandler<TEvent>(IPublisher pub, TEvent e) where TEvent : DomainEventBase;
}
