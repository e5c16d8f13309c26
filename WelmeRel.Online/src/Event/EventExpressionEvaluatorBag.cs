/*
 * Serializable view data for one event expression evaluator: its id, name, UI-support flag and
 * presenter key/value pairs.
 */
using Privitix.Serialization;
using Privitix.Web;
using System.Collections.Generic;

namespace WelmeRel.Online.Event
{
    [Serialize()]
    public class EventExpressionEvaluatorBag : ViewBag
    {
        public EventExpressionEvaluatorBag() { }

        /// <summary>
        /// Keeps the caller's dictionary reference as is, so later changes made through that
        /// reference show up here, and a null argument stays null.
        /// </summary>
        public EventExpressionEvaluatorBag(int iID, string strName, bool bSupportUI, Dictionary<string, string> dctPresenterValues)
        {
            ID = iID;
            Name = strName;
            SupportUI = bSupportUI;
            PresenterValues = dctPresenterValues;
        }

        [Serialize("id")]
        public int ID { get; set; }

        [Serialize()]
        public string Name { get; set; }

        [Serialize()]
        public bool SupportUI { get; set; }

        [Serialize()]
        public Dictionary<string, string> PresenterValues { get; set; }
    }
}
