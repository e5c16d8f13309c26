using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Reflection;
using WelmeRel.Online;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;

namespace WelmeRel.Reporting.v3.Provider.Event
{
	/// <summary>
	/// Breaks where the event rule being processed (data field "EventRule") starts or finishes an
	/// event on the current message, so each stored row is the time before, during or after an
	/// event. The rule is evaluated as on history data (no live notifications).
	/// </summary>
	[Loadable(Installable = true, Description = "Break on event rule events")]
	public class EventRuleResolution : Resolution
	{
		private static readonly DataField m_dfEventRule = new DataField("EventRule", typeof(EventExpressionEvaluator));
		private static readonly DataField m_dfGateUser = new DataField("GateUser", typeof(GateUser));

		private Application m_application;

		public override string DisplayName
		{
			get { return "Event rule"; }
		}

		public override DataField UsingDataField
		{
			get { return m_dfEventRule; }
		}

		public override void Reset()
		{
		}

		protected override bool CheckBreak(ReportDataProviderContext context, DataFieldResolver fncResolver)
		{
			EventExpressionEvaluator evaluator = fncResolver(m_dfEventRule) as EventExpressionEvaluator;
			GateUser user = fncResolver(m_dfGateUser) as GateUser;
			GateMessage message = context.Variables.CurrentMessage;
			if (evaluator == null || user == null || message == null)
				return false;

			if (m_application == null || m_application.ID != context.ApplicationID)
			{
				m_application = new Application();
				m_application.LoadByID(context.ApplicationID);
			}

			ApplicationRuleContext ruleContext = new ApplicationRuleContext(m_application, user, null, false);
			bool bBreak = false;
			foreach (GateEventWriter gateEvent in evaluator.Evaluate(ruleContext, message, null))
			{
				if (gateEvent.IsStage(EventStage.New) || gateEvent.IsStage(EventStage.Finished))
					bBreak = true;
			}
			return bBreak;
		}
	}
}
