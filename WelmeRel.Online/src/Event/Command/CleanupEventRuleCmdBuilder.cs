/*
 * Builds a _CleanupEventRule command that carries one RuleID value and is sent over the route the
 * caller supplies.
 */
using Privitix.Nmea;

namespace WelmeRel.Online.Event.Command
{
	public class CleanupEventRuleCmdBuilder : FRCMD
	{
		public CleanupEventRuleCmdBuilder(int iRuleID, ROUTE route) : base(null, "_CleanupEventRule", ParameterType.Nmea, 0, null)
		{
			base.SetRoute(route);
			this.AddSentence(new FRVAL("RuleID", iRuleID));
		}
	}
}
