/*
 * Runs every event rule of an application over each user's messages, one rule per pass over the
 * user. OnBeginProcessUser takes the next rule and returns whether one was taken. OnEndProcessUser
 * returns whether more rules remain for the user. While setting up a rule, the provider records
 * whether invalid positions are filtered and keeps a day-of-week precondition if the rule has one.
 * It may also attach a handler that inserts a ghost message after each created event. When
 * messages load, earlier ghost messages are removed and new ones are inserted at period
 * boundaries, and the results are keyed by rule ID and user ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using WelmeRel.Online;
using WelmeRel.Tracks;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using Privitix.Collections;
using Privitix.Geo;
using Privitix.ObjectEvent;
using Privitix.Localization;
using Privitix.Time;

namespace WelmeRel.Reporting.v3.Provider.Event
{
	[Privitix.Reflection.Loadable(Installable = true, Description = "Run event rules to produce reporting data.")]
	public class EventRuleReportDataProvider : GateMessageReportDataProvider
	{
		#region Variables

		/// <summary>
		/// Indices of the start and end ghosts inserted into the last loaded list, -1 where none
		/// was inserted; OnMessagesLoaded removes them before inserting new ones, and a change of
		/// user resets it.
		/// </summary>
		private int[] m_iLastAddedGhostIndex = null;
		private int m_iUserID = 0;
		/// <summary>
		/// Position in m_lstEvaluators of the next rule to run for the current user.
		/// </summary>
		private int m_iRuleCount = 0;
		/// <summary>
		/// True when the current rule has an integrity expression with method "_VALID_POSITION";
		/// OnMsgEvaluate then drops messages whose track point is not valid.
		/// </summary>
		private bool m_bFilterInvalid = false;
		private GateUser m_user = null;
		private EventExpressionEvaluator m_evaluator = null;
		private List<EventExpressionEvaluator> m_lstEvaluators = null;
		/// <summary>
		/// Rules per application ID, filled on demand by GetEvaluators.
		/// </summary>
		private Dictionary<int, IList<EventExpressionEvaluator>> m_diEvaluators = new Dictionary<int, IList<EventExpressionEvaluator>>();
		/// <summary>
		/// Set only when the current rule finishes on precondition and its first precondition is of
		/// this type; when non-null, OnMessagesLoaded inserts ghost messages.
		/// </summary>
		private DayOfWeekPeriodEvaluatorPreCondition m_preCondition = null;
		
		/// <summary>
		/// Attached to the current rule's OnEventCreated for an auto-trigger duration postcondition
		/// and detached in OnEndProcessUser.
		/// </summary>
		private EventCreatedHandler m_postConditionHandler = null;

		/// <summary>
		/// Resolved through the base class in place of "EventMessage".
		/// </summary>
		private DataField m_dfEventMessage = new DataField("GateMessage", typeof(GateMessage));

		#endregion

		#region ReportDataProvider Implements
		
		protected override void DoProcess(ReportDataProviderContext context)
		{
			// State from an earlier run is reset. If the application has no rules, base processing
			// is skipped entirely.
			m_iUserID = 0;
			m_iRuleCount = 0;
			m_bFilterInvalid = false;

			// A new cache makes GetEvaluators read the rules again for this run.
			m_diEvaluators = new Dictionary<int, IList<EventExpressionEvaluator>>();
			m_lstEvaluators = new List<EventExpressionEvaluator>(GetEvaluators(context.ApplicationID));
			
			if (m_lstEvaluators.Count > 0)
			{
				base.DoProcess(context);
			}
		}

		public override bool OnBeginProcessUser(int iUserID)
		{
			// Only a change of user resets the rule position and ghost indices, so repeated calls
			// for the same user step through the rules in order.
			if (m_iUserID != iUserID)
			{
				m_iUserID = iUserID;
				m_user = GetGateUser(iUserID);
				m_iRuleCount = 0;
				m_iLastAddedGhostIndex = null;
			}

			bool b = false;

			// Each call consumes one rule and returns false once all have been taken.
			if (m_iRuleCount < m_lstEvaluators.Count)
			{
				b = true;
				m_evaluator = m_lstEvaluators[m_iRuleCount++];
				
				// The checkpoint for key "ruleID_userID" decides whether the rule's settings below
				// are set up.
				if (Coordinator.RunCheckpoint(GetStateKey()))
				{
					m_bFilterInvalid = m_evaluator.Expressions.Exists(delegate(EventExpression exp) { return exp is IntegrityEventExpression && ((IntegrityEventExpression)exp).Method == "_VALID_POSITION"; });
					
					if (m_evaluator.FinishOnPreCondition && m_evaluator.PreConditions.Count > 0 && m_evaluator.PreConditions[0] is DayOfWeekPeriodEvaluatorPreCondition)
					{
						m_preCondition = (DayOfWeekPeriodEvaluatorPreCondition)m_evaluator.PreConditions[0];
					}
					else
					{
						m_preCondition = null;
					}

					// Picks the first duration postcondition that auto-triggers and has a positive
					// duration.
					EventDurationEvaluatorPostCondition pcAutoTrigger = m_evaluator.PostConditions.FindIf(
						delegate(EvaluatorPostCondition _pc)
						{
							EventDurationEvaluatorPostCondition _pcedurt = _pc as EventDurationEvaluatorPostCondition;
							return  _pcedurt != null && _pcedurt.AutoTrigger && _pcedurt.EventDuration > 0L;
						}
					) as EventDurationEvaluatorPostCondition;

					if (pcAutoTrigger != null)
					{
						// For each created event, a ghost copy of the current message is inserted
						// EventDuration ticks later. For example, a message at 10:00 with a
						// 5-minute duration (3,000,000,000 ticks) gives a ghost at 10:05 with the
						// same position, velocity and records.
						m_postConditionHandler
						= delegate(EventExpressionEvaluator _evaluator, GateEventWriter _event)
						{
							// create ghost message
							GateMessage msg = Context.Variables.CurrentMessage;
							DateTime dtghost = msg.TrackPoint.UTC.AddTicks(pcAutoTrigger.EventDuration);
							TrackPoint tp = msg.TrackPoint;
							TrackPoint tpghost = new TrackPoint(tp.Position, tp.Velocity, dtghost, true, tp.ID);
							// The records are copied into a new array for the ghost.
							List<GateMessageRecord> recordslst = new List<GateMessageRecord>(msg.Records);
							GateMessageRecord[] recordsghost = recordslst.ToArray();

							GhostGateMessage ghostmsg2 = new GhostGateMessage(tpghost, recordsghost, msg.ServerTimeStamp, msg.UserID, msg.DeviceID);
							InsertGhostMessage(ghostmsg2);
						};
						
						m_evaluator.OnEventCreated += m_postConditionHandler;
					}
				}
			}

			return b;
		}
		
		public override bool OnEndProcessUser(int iUserID)
		{
			// Ghosts inserted by the handler are removed and the handler is detached, so it does
			// not fire while the next rule runs.
			if (m_postConditionHandler != null)
			{
				RemoveGhostMessages();
				m_evaluator.OnEventCreated -= m_postConditionHandler;
				m_postConditionHandler = null;
			}

			return (m_iRuleCount < m_lstEvaluators.Count);
		}

		protected override bool OnMsgEvaluate(ReportDataProviderContext context, GateMessage msg, int iUserID)
		{
			// When filtering is off, every message passes. When it is on, valid positions pass,
			// and ghosts pass even with invalid track points.
			return !m_bFilterInvalid || msg.TrackPoint.Valid || msg is GhostGateMessage;
		}

		protected override void OnMessagesLoaded(ReportDataProviderContext context, List<GateMessage> messages, int iUserID, DateTime from, DateTime to)
		{
			// The previous load's ghosts are removed, skipping -1 and out-of-range indices.
			// Removing [1] before [0] keeps [0] pointing at the same message when it is the lower
			// index.
			if (m_iLastAddedGhostIndex != null)
			{
				if (m_iLastAddedGhostIndex[1] > -1 && m_iLastAddedGhostIndex[1] < messages.Count)
				{
					messages.RemoveAt(m_iLastAddedGhostIndex[1]);
				}
				
				if (m_iLastAddedGhostIndex[0] > -1 && m_iLastAddedGhostIndex[0] < messages.Count)
				{
					messages.RemoveAt(m_iLastAddedGhostIndex[0]);
				}
			}
						
			// Ghosts are only inserted for a day-of-week precondition. Rules with any integrity
			// expression get start and end ghosts; the others get one boundary ghost.
			if (m_preCondition != null)
			{
				if (m_evaluator != null && m_evaluator.Expressions.Exists(delegate(EventExpression exp) { return exp is IntegrityEventExpression; } ))
				{
					m_iLastAddedGhostIndex = m_AddGhostMessageIncludeStartAndEnd(messages, context.ApplicationID, from, to);
				}
				else if (m_evaluator != null)
				{
					m_iLastAddedGhostIndex = m_AddGhostMessage(messages, context.ApplicationID, from, to);
				}
			}
			else
			{
				m_iLastAddedGhostIndex = null;
			}
		}
				
		/// <summary>
		/// Finds the first period whose stop time on dtStart's day lies inside it and that spans
		/// under 0.99 days. It inserts a ghost at the period start and a falsified ghost at the
		/// period end, and returns {startIndex, endIndex} with -1 for any ghost not added.
		/// </summary>
		private int[] m_AddGhostMessageIncludeStartAndEnd(List<GateMessage> messages, int iApplicationID, DateTime dtStart, DateTime dtEnd)
		{
			int index1 = -1;
			int index2 = -1;

			DayOfWeekPeriod foundPeriod = null;
			DateTime dtEvent = DateTime.MinValue;
			DateTime dtEventStart = DateTime.MinValue;

			TimeZoneManager manager = new TimeZoneManager();
			Privitix.Localization.TimeZone tz = manager.GetApplicationResource(iApplicationID);
			foreach (DayOfWeekPeriod period in m_preCondition.Periods)
			{

				// dtStart is treated as the day's origin. For example, dtStart 00:00 with a period
				// of 08:00 to 17:00 gives 08:00 and 17:00.
				dtEventStart = dtStart.Add(period.StartTimeOfDay);
				dtEvent = dtStart.Add(period.StopTimeOfDay);
				// For example, 08:00 to 17:00 spans 0.375 days and qualifies, while 00:00 to
				// 23:59:59.999 spans about 0.99999 days and is skipped.
				if (period.Contains(dtEvent, tz) && (period.StopTimeOfDay - period.StartTimeOfDay).TotalDays < 0.99)
				{
					foundPeriod = period;
					break;
				}
			}

			// Nothing is inserted unless the period end falls before the end of the loaded range.
			if (foundPeriod != null && dtEvent != DateTime.MinValue && dtEvent < dtEnd)
			{
				GateMessage msgFound = null;
				GateMessage msgFoundStart = null;
				int iMsgIndex = 0;
				int iMsgStartIndex = 0;
				// Each ghost copies the last message before its boundary. With messages in time
				// order, each count is the insertion position that keeps that order.
				foreach (GateMessage msg in messages)
				{
					if (msg.TrackPoint.UTC < dtEventStart)
					{
						msgFoundStart = msg;
						iMsgStartIndex++;
					}

					if (msg.TrackPoint.UTC < dtEvent)
					{
						msgFound = msg;
						iMsgIndex++;
					}
				}

				// When no message precedes a boundary, the first message is copied instead.
				if (msgFoundStart == null && messages.Count > 0)
				{
					msgFoundStart = messages[0];
				}

				if (msgFound == null && messages.Count > 0)
				{
					msgFound = messages[0];
				}

				if (msgFound != null)
				{
					TrackPoint trackPoint = msgFound.TrackPoint;
					TrackPoint tpghost = new TrackPoint(trackPoint.Position, trackPoint.Velocity, dtEvent, true, trackPoint.ID);
					List<GateMessageRecord> recordslst = new List<GateMessageRecord>(msgFound.Records);
					GateMessageRecord[] recordsghost = recordslst.ToArray();

					msgFound = new GhostGateMessage(tpghost, recordsghost, msgFound.ServerTimeStamp, msgFound.UserID, msgFound.DeviceID);
					// Only the end ghost is marked Falsify.
					msgFound.Falsify = true;

					index2 = iMsgIndex;
					messages.Insert(iMsgIndex, msgFound);
				}

				if (msgFoundStart != null)
				{
					TrackPoint trackPoint = msgFoundStart.TrackPoint;
					TrackPoint tpghost = new TrackPoint(trackPoint.Position, trackPoint.Velocity, dtEventStart, true, trackPoint.ID);
					List<GateMessageRecord> recordslst = new List<GateMessageRecord>(msgFoundStart.Records);
					GateMessageRecord[] recordsghost = recordslst.ToArray();

					msgFoundStart = new GhostGateMessage(tpghost, recordsghost, msgFoundStart.ServerTimeStamp, msgFoundStart.UserID, msgFoundStart.DeviceID);
					// The start ghost is inserted after the end ghost. When it lands at or before
					// index2, the end ghost moves one place: index2 3 with the start inserted at 1
					// gives 4.
					messages.Insert(iMsgStartIndex, msgFoundStart);
					index1 = iMsgStartIndex;

					if (index2 > -1 && index1 <= index2)
					{
						index2++;
					}
				}

				// With no messages, and dtStart after the user's creation, two ghosts with zero
				// position and no records are added: the start at 0 and the falsified end at 1.
				if (messages.Count == 0)
				{
					if (m_user != null && dtStart > m_user.Created)
					{
						msgFoundStart = new GhostGateMessage(new TrackPoint(new Position(0, 0), new Velocity(0, 0), dtEventStart, false), new GateMessageRecord[] { }, dtEventStart, m_iUserID, 0);
						messages.Add(msgFoundStart);
						msgFound = new GhostGateMessage(new TrackPoint(new Position(0, 0), new Velocity(0, 0), dtEvent, false), new GateMessageRecord[] { }, dtEvent, m_iUserID, 0);
						msgFound.Falsify = true;
						messages.Add(msgFound);

						index1 = 0;
						index2 = 1;
					}
				}
				
			}

			return new int[] { index1, index2 };
		}

		/// <summary>
		/// Chooses a period and inserts one falsified ghost at its boundary on dtStart's day,
		/// copied from the last message at or before it. Returns {-1, index}.
		/// </summary>
		private int[] m_AddGhostMessage(List<GateMessage> messages, int iApplicationID, DateTime dtStart, DateTime dtEnd)
		{
			int index1 = -1;
			int index2 = -1;

			DayOfWeekPeriod foundPeriod = null;
			DateTime dtEvent = DateTime.MinValue;

			TimeZoneManager manager = new TimeZoneManager();
			Privitix.Localization.TimeZone tz = manager.GetApplicationResource(iApplicationID);
			for (int i = 0; i < m_preCondition.Periods.Count; i++)
			{
				DayOfWeekPeriod period = m_preCondition.Periods[i];

				// The boundary is the stop time for Outside periods and the start time otherwise.
				dtEvent = dtStart.Add(period.EvaluationMethod == PeriodEvaluationMethod.Outside ? period.StopTimeOfDay : period.StartTimeOfDay);
				if (period.Contains(dtEvent, tz))
				{
					// After the last period, the next one wraps to the first.
					int iNextPeriodIndex = (i + 1) % m_preCondition.Periods.Count;
					DayOfWeekPeriod nextPeriod = m_preCondition.Periods[iNextPeriodIndex];

					bool bAdjacentWeekDay = false;
					// True only when the next period is on the following weekday, with Sunday
					// followed by Monday. All and other values stay false.
					switch (period.DayOfWeek)
					{
						case PeriodDayOfWeek.Monday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Tuesday); break;
						case PeriodDayOfWeek.Tuesday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Wednesday); break;
						case PeriodDayOfWeek.Wednesday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Thursday); break;
						case PeriodDayOfWeek.Thursday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Friday); break;
						case PeriodDayOfWeek.Friday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Saturday); break;
						case PeriodDayOfWeek.Saturday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Sunday); break;
						case PeriodDayOfWeek.Sunday: bAdjacentWeekDay = (nextPeriod.DayOfWeek == PeriodDayOfWeek.Monday); break;
					}
					
					// Taken together, the branches reject a period only in two cases: it runs into
					// the next weekday's period without a gap, or it is an All period with no gap
					// to the next.
					if (bAdjacentWeekDay && IsPeriodGap(period.StopTimeOfDay, nextPeriod.StartTimeOfDay))
					{
						foundPeriod = period;
						break;
					}
					else if (nextPeriod == period && (period.DayOfWeek != PeriodDayOfWeek.All || IsPeriodGap(period.StopTimeOfDay, nextPeriod.StartTimeOfDay)))
					{
						foundPeriod = period;
						break;
					}
					else if (!bAdjacentWeekDay && (period.DayOfWeek != PeriodDayOfWeek.All || IsPeriodGap(period.StopTimeOfDay, nextPeriod.StartTimeOfDay)))
					{
						foundPeriod = period;
						break;
					}
				}
			}

			if (foundPeriod != null && dtEvent != DateTime.MinValue && dtEvent < dtEnd)
			{
				GateMessage msgFound = null;
				int iMsgIndex = 0;
				// Stops at the first message after the boundary. Messages exactly at the boundary
				// count as before it, unlike the strict comparison in the start-and-end variant.
				foreach (GateMessage msg in messages)
				{
					if (msg.TrackPoint.UTC > dtEvent)
					{
						break;
					}
					msgFound = msg;
					iMsgIndex++;
				}

				if (msgFound != null)
				{
					TrackPoint trackPoint = msgFound.TrackPoint;
					TrackPoint tpghost = new TrackPoint(trackPoint.Position, trackPoint.Velocity, dtEvent, true, trackPoint.ID);
					List<GateMessageRecord> recordslst = new List<GateMessageRecord>(msgFound.Records);
					GateMessageRecord[] recordsghost = recordslst.ToArray();

					// This ghost keeps the source message's LongID, unlike the ghosts of the other
					// insert paths.
					msgFound = new GhostGateMessage(msgFound.LongID, tpghost, recordsghost, msgFound.ServerTimeStamp, msgFound.UserID, msgFound.DeviceID);
					msgFound.Falsify = true;

					index2 = iMsgIndex;
					messages.Insert(iMsgIndex, msgFound);
				}
			}

			return new int[] { index1, index2 };
		}

		/// <summary>
		/// False only when one period ends at 23:59:59.999 and the next starts at 00:00:00, which
		/// means the time is continuous across midnight.
		/// </summary>
		private static bool IsPeriodGap(TimeSpan periodEnd, TimeSpan nextPeriodStart)
		{
			return (periodEnd != new TimeSpan(0, 23, 59, 59, 999) || nextPeriodStart != new TimeSpan(0, 0, 0));
		}

		#endregion

		#region IReportDataProvider Implements

		public override StateKey StateKeyColumns
		{
			get
			{
				return StateKey.EventRule | StateKey.User;
			}
		}
	
		protected override string GetStateKey()
		{
			// For example, rule 12 and user 345 give "12_345"; GetUserIDFromKey and OnTrackDirty
			// use the same format.
			return m_evaluator.ID.ToString() + "_" + m_iUserID.ToString();
		}

		protected override int GetUserIDFromKey(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("Checkpoint key is null.");
			}

			// "12_345" yields 345. A key without exactly one underscore, or with a non-integer
			// second part, throws.
			string[] arKeys = key.Split('_');
			int iUserID;
			if (arKeys.Length == 2 && int.TryParse(arKeys[1], out iUserID))
			{
				return iUserID;
			}
			else
			{
				throw new ArgumentException("Ivalid checkpoint key: " + key);
			}
		}

		#endregion

		#region DataProvider Member

		internal override IEnumerable<KeyValuePair<string, object>> DataKeyColumns
		{
			get
			{
				// Reads the current rule, so it needs m_evaluator to be set by OnBeginProcessUser.
				return  new KeyValuePair<string, object>[]
				{
					new KeyValuePair<string, object>("UserID", m_iUserID),
					new KeyValuePair<string, object>("EventRuleID", m_evaluator.ID)
				};
			}
		}
		
		protected override object DoResolveDataField(DataField field)
		{
			switch (field.Name)
			{
				case "EventMessage": return base.DoResolveDataField(m_dfEventMessage);
				case "EventRule": return m_evaluator;
				case "EventRuleName": return m_evaluator.Name;
				case "EventRuleID": return m_evaluator.ID;
				default: return base.DoResolveDataField(field);
			}
		}
				
		/// <summary>
		/// Get the data provided by this data provider. NOTE: if overridden, ensure the base class implementation is included.
		/// </summary>
		public override DataField[] Provides
		{
			get
			{
				// The EventArgument fields have no case in DoResolveDataField, so they fall
				// through to the base resolver.
				List<DataField> fields = new List<DataField>(base.Provides);
				
				fields.Add(new DataField("EventMessage", typeof(GateMessage)));
				fields.Add(new DataField("EventRule", typeof(EventExpressionEvaluator)));
				fields.Add(new DataField("EventRuleName", typeof(string)));
				fields.Add(new DataField("EventRuleID", typeof(int)));
				fields.Add(new DataField("EventArgument", typeof(string)));
				fields.Add(new DataField("EventArgument1", typeof(string)));
				fields.Add(new DataField("EventArgument2", typeof(string)));
				fields.Add(new DataField("EventArgument3", typeof(string)));
				fields.Add(new DataField("EventArgument4", typeof(string)));
				fields.Add(new DataField("EventArgument5", typeof(string)));
				fields.Add(new DataField("EventArgument6", typeof(string)));
				fields.Add(new DataField("EventArgument7", typeof(string)));
				fields.Add(new DataField("EventArgument8", typeof(string)));
				fields.Add(new DataField("EventArgument9", typeof(string)));
				fields.Add(new DataField("EventArgument10", typeof(string)));
				fields.Add(new DataField("EventArgument11", typeof(string)));
				fields.Add(new DataField("EventArgument12", typeof(string)));
				fields.Add(new DataField("EventArgument13", typeof(string)));
				fields.Add(new DataField("EventArgument14", typeof(string)));
				fields.Add(new DataField("EventArgument15", typeof(string)));
				fields.Add(new DataField("EventArgument16", typeof(string)));
				fields.Add(new DataField("EventArgument17", typeof(string)));
				fields.Add(new DataField("EventArgument18", typeof(string)));
				fields.Add(new DataField("EventArgument19", typeof(string)));
				fields.Add(new DataField("EventArgument20", typeof(string)));
				return fields.ToArray();
			}
		}

		#endregion

		#region ResourcePlugin Member
		
		public override string ProviderTypeDisplayName
		{
			get
			{
				return "Event Rule data provider";
			}
		}

		public override IList<Column> DefaultColumns
		{
			get
			{
				List<Column> columns = new List<Column>(base.DefaultColumns);
				columns.Add(new ValueColumn("EventRuleID", null, new DataField("EventRuleID", typeof(int))));
				columns.Add(new ValueColumn("RuleName", null, new DataField("EventRuleName", typeof(string))));
				return columns;
			}
		}

		#endregion

		#region IDataProvider Members

		/// <summary>
		/// Gets the default Resolution.
		/// </summary>
		/// <value>The default Resolution.</value>
		public override Resolution DefaultResolution
		{
			get { return new EventRuleResolution(); }
		}

		/// <summary>
		/// Gets if the specified resolution is supported by this report data provider.
		/// </summary>
		/// <param name="resolution">The resolution.</param>
		public override bool SupportResolution(Resolution resolution)
		{
			return resolution is EventRuleResolution;
		}
		#endregion

		protected override void OnTrackDirty(int iApplicationID, UserTrackEventPublisher.UserTrackDirtyArgument trackDirtyArgument)
		{
			// Marks each rule's state for the user over the changed time range, so those
			// checkpoints run again.
			foreach (EventExpressionEvaluator evaluator in GetEvaluators(iApplicationID))
			{
				SetState(iApplicationID, new string[] { evaluator.ID + "_" + trackDirtyArgument.UserID }, trackDirtyArgument.From, trackDirtyArgument.To);
			}
		}

		protected IList<EventExpressionEvaluator> GetEvaluators(int iApplicationID)
		{
			// An application's rules are read once and cached until DoProcess replaces the
			// dictionary.
			if (m_diEvaluators == null || !m_diEvaluators.ContainsKey(iApplicationID))
			{
				EventExpressionEvaluatorReader reader = new EventExpressionEvaluatorReader();
				m_diEvaluators[iApplicationID] = new List<EventExpressionEvaluator>(reader.GetByApplication(iApplicationID, true));
			}
			return m_diEvaluators[iApplicationID];
		}

		protected override ProviderQuery CreateProviderQuery()
		{
			StringBuilder builder = new StringBuilder("SELECT");
			foreach (Column column in this.Columns)
			{
				// Each column's store slot is selected under the column's name. The trailing comma
				// is removed by the line that follows.
				builder.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, " {0} AS '{1}',", column.ReportDataStoreSlot.ColumnName, column.Name);
			}
			--builder.Length;
			builder.Append(" FROM reportv3_data_store LEFT JOIN reportv3_data_store_ext01 ON reportv3_data_store.report_data_store_id = reportv3_data_store_ext01.report_data_store_id WHERE report_data_provider_id = ");
			builder.Append(this.ID);
			// The bracketed placeholders are bound by the parameters added below. The period
			// condition keeps stored rows whose time range overlaps the report period.
			builder.Append(" AND application_id = [ApplicationID]");
			builder.Append(" AND data_time_stamp_end >= [PeriodStart] AND data_time_stamp_start <= [PeriodEnd]");
			ProviderQuery query = new ProviderQuery(ProviderDAO.QueryID, this.Name, new Query.QueryTexts(builder.ToString(), null), false, null);
			query.AddParameter(new QueryReportSqlParameter("ApplicationID", false, typeof(int), "Applications", "Name", "ApplicationID"));
			query.AddParameter(new PeriodReportSqlParameter());

			return query;
		}

		public override void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
		{
			base.OnEvent(iSubscriberID, sender, strOperation, arg);
			if (strOperation.Equals("ReportDirty") && sender is EventExpressionEvaluatorWriter)
			{
				Array array = arg as Array;
				int iApplicationID = (int)array.GetValue(0);
				int iEvaluatorID = sender.ID;
			}
		}

		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			ObjectEventManager m_manager = new ObjectEventManager();
			// Subscribes this provider to "ReportDirty" from the rule writer type, which OnEvent
			// then receives.
			m_manager.Subscribe(0, typeof(EventExpressionEvaluatorWriter), this.ID, this.GetType(), "ReportDirty");
		}
	}
}
