/*
 * Adapts an EventExpressionEvaluator to IBORepresentation by reading its ID, name and description
 * on demand and naming the writer type as the represented BO type.
 */
using System;
using Privitix;
using WelmeRel.Online.Event;
namespace WelmeRel.Online.Event
{
    public class EventExpressionEvaluatorRepresentation : IBORepresentation
    {
        public EventExpressionEvaluator Evaluator { get; set; }
        public EventExpressionEvaluatorRepresentation(EventExpressionEvaluator evaluator){
            this.Evaluator = evaluator;
        }
        #region Implementation of IBORepresentation
        /// <summary>
        /// These getters read through Evaluator on every access, so it must be non-null, and
        /// assigning a new Evaluator changes what they return.
        /// </summary>
        public int ID { get { return this.Evaluator.ID; } }
        public string Name { get { return this.Evaluator.Name; } }
        public string Description { get { return this.Evaluator.Description; } }
        public Type RepresentingBOType { get { return typeof(EventExpressionEvaluatorWriter); } }
        #endregion
    }
}
