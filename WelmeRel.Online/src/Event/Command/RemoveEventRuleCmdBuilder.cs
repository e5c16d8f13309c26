/*
 * Builds a _RemoveEventRule command that holds the rule ID as text and has no route set.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Event.Command
{
	public class RemoveEventRuleCmdBuilder : FRCMD
	{
		public RemoveEventRuleCmdBuilder(int iRuleID) : base(null, "_RemoveEventRule", ParameterType.Nmea, 0, null)
		{
			this.AddSentence(new FRVAL("RuleID", iRuleID.ToString()));
		}
	}
}
