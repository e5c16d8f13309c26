/*
 * Check over a rule context, the current GateMessage and a message handle that returns true or
 * false.
 */
using WelmeRel.Online.Message;

namespace WelmeRel.Online.Event
{
    public interface IPreCondition
    {
        bool Evaluate(ApplicationRuleContext ruleContext, GateMessage gateMessageCurrent, GateMessageHandle messageHandle);
    }
}
