/*
 * Turns the non-hidden event expression evaluators of one application into IBORepresentation
 * items. Each evaluator is wrapped in an EventExpressionEvaluatorRepresentation, and the writer
 * type is reported as the represented BO type. Unlike the explicit interface method in
 * EventExpressionEvaluatorReader, no role filter is applied, so every evaluator the reader returns
 * is yielded.
 */
using System;
using System.Collections.Generic;
using Privitix;
namespace WelmeRel.Online.Event
{
    public class EventExpressionEvaluatorBORepresentationReader : IBORepresentationReaderTypeProvider, IBORepresentationReader
    {
        #region Implementation of IBORepresentationReader

        public IEnumerable<IBORepresentation> GetByApplication(int iApplicationID)
        {
            // Because this is an iterator, the reader is created and queried only when enumeration
            // starts, and again on each fresh enumeration.
            foreach (EventExpressionEvaluator eventExpressionEvaluator in
                new EventExpressionEvaluatorReader().GetByApplication(iApplicationID,false))
            {
                yield return new EventExpressionEvaluatorRepresentation(eventExpressionEvaluator);
            }
        }

        #endregion

        #region Implementation of IBORepresentationReaderTypeProvider

        public Type RepresentingBOType { get { return typeof (EventExpressionEvaluatorWriter); } }

        #endregion
    }
}
