/*
 * Serializable record of one named value attached to an expression evaluator, as returned by
 * EventPresenterReader. The constructor fills all four settable properties with no validation, so
 * null strings are accepted.
 */
using Privitix.Serialization;

namespace WelmeRel.Online.Event
{
    [Privitix.Serialization.Serialize]
    public class EventPresenterBag
    {
        public EventPresenterBag(int iID, int iExpressionEvaluatorID, string strName, string strValue)
        {
            ID = iID;
            ExpressionEvaluatorID = iExpressionEvaluatorID;
            Name = strName;
            Value = strValue;
        }

        [Privitix.Serialization.Serialize]        
        public int ID { get; set; }

        [Privitix.Serialization.Serialize]        
        public int ExpressionEvaluatorID { get; set; }

        [Privitix.Serialization.Serialize]        
        public string Name { get; set; }

        [Privitix.Serialization.Serialize]        
        public string Value { get; set; }
    }
}
