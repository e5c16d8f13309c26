/*
 * Check over a GateEventWriter and a rule context that returns true or false.
 */
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Event
{
    public interface IPostCondition
    {
        bool Evaluate(GateEventWriter lstEvents, ApplicationRuleContext ruleContext);
    }
}
