/*
 * An event writer for report processing: its builder takes the user, rule, application, stage and
 * namespace, plus a zero-coordinate bounding box carrying start and end.
 */
using System;
using WelmeRel.Online.Event;
using Privitix.Geo;

namespace WelmeRel.Reporting.v3.Provider.Event
{
	public class ReportGateEventWriter : GateEventWriter
	{
		public ReportGateEventWriter(int iUserID, int iRuleID, int iApplicationID, EventStage stage, string strNamespace, DateTime start, DateTime end)
		{
			SetBuilder(new GateEventWriterBuilder(0, stage, iUserID, iRuleID, iApplicationID, new BoundingBox(0, 0, 0, 0, 0, 0, 0, 0, start, end), false, null, strNamespace, 0));
		}
	}
}
