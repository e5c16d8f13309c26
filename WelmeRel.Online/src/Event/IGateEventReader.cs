/*
 * Declares a handler delegate that takes a task execution context, and a reader contract for gate
 * events of an application; each overload returns up to a count of events in a chosen sort order.
 */
using System;
using System.Collections.Generic;

using Privitix.Scheduling;

namespace WelmeRel.Online.Event
{
    public delegate void ExecuteHandler(object sender, ITaskExecutionContext context);

    /// <summary>
    /// Reads logged gate events.
    /// </summary>
    public interface IGateEventReader
    {
        IEnumerable<GateEvent> GetGateEvent(int iApplicationId, DateTime dtTimeStamp, int iViewID, long lngIndex, int iCount, bool bAscending);
        /// <summary>
        /// Both window overloads read from a start index within a UTC range filtered by an
        /// evaluator ID; the next one also narrows by user ID.
        /// </summary>
        IEnumerable<GateEvent> GetGateEvent(int iApplicationId, long lStartIndex, int iCount, DateTime utcStart, DateTime utcEnd, int iEventExpressionEvaluatorID, bool bAscending);
        IEnumerable<GateEvent> GetGateEvent(int iApplicationId, long lStartIndex, int iCount, DateTime utcStart, DateTime utcEnd, int iEventExpressionEvaluatorID, int iUserID, bool bAscending);
    }
}
