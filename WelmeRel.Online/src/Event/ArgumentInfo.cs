/*
 * Holds one serializable argument definition, with a name, start and end templates and a rule ID,
 * all set only through the constructor; RuleID is serialized under the key "ruleId".
 */
using Privitix.Serialization;

namespace WelmeRel.Online.Event
{
    [Serialize()]
    public class ArgumentInfo
    {
        public ArgumentInfo(string strName, string strStartTemplate, string strEndTemplate, int iRuleID)
        {
            Name = strName;
            StartTemplate = strStartTemplate;
            EndTemplate = strEndTemplate;
            RuleID = iRuleID;
        }

        [Serialize()]
        public string Name { get; private set; }
        [Serialize()]
        public string StartTemplate { get; private set; }
        [Serialize()]
        public string EndTemplate { get; private set; }
        [Serialize("ruleId")]
        public int RuleID { get; private set; }
    }
}
