using Privitix.DomainEvent;

namespace WelmeRel.Online.Event
{
    /// <summary>
    /// Raised after a position has been evaluated, carrying the rules and events it triggered.
    /// </summary>
    public class EventsEvaluatedDomainEvent : DomainEventBase
    {
        /// <summary>
        /// Gets the evaluated events context.
        /// </summary>
        /// <value>
        /// The evaluated events context.
        /// </value>
        public EvaluatedEventsContext EvaluatedEventsContext { get; private set; }

        /// <summary>
        /// Initializes new instance of <see cref="EventsEvaluatedDomainEvent"/>.
        /// </summary>
        /// <param name="evaluatedEventsContext">Defines events and rules trigerred as a result of evaluating position.</param>
        public EventsEvaluatedDomainEvent(EvaluatedEventsContext evaluatedEventsContext)
        {
            EvaluatedEventsContext = evaluatedEventsContext;
        }
    }
}
