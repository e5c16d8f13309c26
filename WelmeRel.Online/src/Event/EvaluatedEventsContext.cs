/*
 * Carries the event bags evaluated for one gate message together with that message; both are set
 * once in the constructor, and the sequence is kept as passed rather than copied.
 */
using System.Collections.Generic;
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Event
{
    public class EvaluatedEventsContext
    {
        public EvaluatedEventsContext(IEnumerable<GateEventBag> evaluatedEvents, GateMessage gateMessage)
        {
            EvaluatedEvents = evaluatedEvents;
            GateMessage = gateMessage;
        }

        public IEnumerable<GateEventBag> EvaluatedEvents { get; private set; }

        public GateMessage GateMessage { get; private set; }
    }
}
