/*
 * Delegate type that returns keyed GateEventWriter pairs for an evaluator and a user ID.
 */
using System.Collections.Generic;

namespace WelmeRel.Online.Event
{
    public delegate IEnumerable<KeyValuePair<string, GateEventWriter>> EventLoadHandler(EventExpressionEvaluator evaluator, int iUserID);
}
