using System;
using System.Configuration;
using System.Data.Odbc;
using System.Linq;
using System.Text.RegularExpressions;
using Privitix.Geo;
using Privitix.Profiling;
using WelmeRel.Terminal.Profiler;
using Xunit;

namespace WelmeRel.Online.Tests
{
	/// <summary>The Terminal (087) and Event (062) RPC namespaces on a device's data.</summary>
	[Collection("Gateway")]
	public class TerminalEventRpcTests
	{
		public TerminalEventRpcTests(GatewayFixture gateway)
		{
		}

		/// <summary>Terminal: the session of a device that reported is listed with the sentences it sent.</summary>
		[Fact]
		public void TerminalListsTheDevicesSessionAndItsMessages()
		{
			DateTime dtUtc = DateTime.UtcNow;
			HttpDeviceInputTests.Report(DeviceUser.PASSWORD, new Position(25.2797, 54.6872, 110), dtUtc);
			string strSessions = ServiceRpc.Result("Terminal", "GetSessionList", "{\"dtLastUsed\":\"" + dtUtc.AddMinutes(-5).ToString("s") + "Z\",\"bIncludeAuthenticated\":true}");
			Assert.Contains(DeviceUser.USERNAME, strSessions);
			// The device's sessions (other tests connect it too); the messages of one of them hold the report.
			Assert.Contains(Regex.Matches(strSessions, "\"id\":(\\d+)").Cast<Match>(), match => ServiceRpc.Result("Terminal", "GetMessageList", "{\"lngID\":" + match.Groups[1].Value +
				",\"strType\":\"TerminalSessionID\",\"dtLastUpdate\":\"" + dtUtc.AddMinutes(-5).ToString("s") + "Z\"}").Contains("5441.23200,N"));
		}

		/// <summary>Terminal profiling (Profiler.config, 089's target): the gateway's RPC calls are counted by hour.</summary>
		[Fact]
		public void ProfilingCountersCountTheGatewaysRpcCalls()
		{
			ServiceRpc.Result("Terminal", "GetProfilingItemsGroupedByDay", "{}");
			string strHours = ServiceRpc.Result("Terminal", "GetProfilingItemsGroupedByHour", "{}");
			Assert.Contains("\"Name\":\"Rpc\"", strHours);
			Assert.Contains("\"Label\":\"Terminal.GetProfilingItemsGroupedByDay\"", strHours);
		}

		/// <summary>Terminal profiling: two snapshots of a channel merged into one group count their label over the group's whole range.</summary>
		[Fact]
		public void MergedProfilingChannelCountsItsLabelsOverTheMergedRange()
		{
			DateTime dtStart = new DateTime(2024, 1, 1, 10, 0, 0, DateTimeKind.Utc);
			CalcChannelBag first = new CalcChannelBag("Rpc", 0, 1, dtStart, dtStart.AddMinutes(1));
			first.AppendResult(new CalcChannelBag.LabelResultBag("Terminal.GetSessionList", 1, 0, 0, 0, dtStart, first));
			CalcChannelBag second = new CalcChannelBag("Rpc", 0, 2, dtStart.AddMinutes(1), dtStart.AddMinutes(3));
			second.AppendResult(new CalcChannelBag.LabelResultBag("Terminal.GetSessionList", 2, 0, 0, 0, dtStart, second));
			// 3 calls over 3 minutes
			Assert.Equal(1.0, CalcChannelBag.Merge(first, second).GetResultByLabel("Terminal.GetSessionList").CountPerMinute, 6);
		}

		/// <summary>Terminal profiling: the list a flush request reads keeps its flushes when the target's peeks are cleared meanwhile.</summary>
		[Fact]
		public void ProfilingListReadByAFlushRequestKeepsItsFlushes()
		{
			TerminalProfilingTarget target = new TerminalProfilingTarget();
			target.PrintPeek(new CalcChannel("Rpc"));
			FlushList flushList = target.FlushData;
			target.ClearTemporaryChannelData();
			Assert.Equal(1, flushList.Count);
		}

		/// <summary>Terminal profiling: a flush request right after the hourly flush leaves the flushed counters as they were.</summary>
		[Fact]
		public void ProfilingPeekRightAfterAFlushIsNotKeptInIt()
		{
			TerminalProfilingTarget target = new TerminalProfilingTarget();
			CalcChannel channel = new CalcChannel("Rpc");
			System.Threading.Thread.Sleep(2000);
			target.Print(channel);
			target.PrintPeek(channel.Clone());
			target.ClearTemporaryChannelData();
			Assert.Equal(1, target.FlushData[0].Count);
		}

		/// <summary>Event: the application's rule is listed and an event it raised for the user is closed.</summary>
		[Fact]
		public void RuleIsListedAndItsEventClosed()
		{
			// The rule and its open event as the rule engine stores them (tables gate_event_expression_evaluator, event).
			Execute("INSERT INTO gate_event_expression_evaluator (application_id, name, support_ui, disabled) VALUES (?, 'Speeding', 1, 0)", DeviceUser.Application.ID);
			Execute("INSERT INTO event (application_id, expression_evaluator_id, user_id, min_time_stamp, max_time_stamp, ongoing, closed, server_time_stamp) " +
				"SELECT ?, MAX(gate_event_expression_evaluator_id), ?, UTC_TIMESTAMP(), UTC_TIMESTAMP(), 1, 0, UTC_TIMESTAMP() FROM gate_event_expression_evaluator", DeviceUser.Application.ID, DeviceUser.User.ID);
			Assert.Contains("Speeding", ServiceRpc.Result("Event", "GetRules", "{\"iCount\":10}"));
			object lEventID = GatewayFixture.Scalar("SELECT MAX(event_id) FROM event WHERE user_id = " + DeviceUser.User.ID);
			ServiceRpc.Result("Event", "CloseEvents", "{\"arrEventIDs\":[" + lEventID + "]}");
			Assert.Equal(1, Convert.ToInt32(GatewayFixture.Scalar("SELECT closed FROM event WHERE event_id = " + lEventID)));
		}

		private static void Execute(string strSql, params object[] arrValues)
		{
			using (OdbcConnection conn = new OdbcConnection(ConfigurationManager.ConnectionStrings["ConnStr"].ConnectionString))
			using (OdbcCommand cmd = new OdbcCommand(strSql, conn))
			{
				foreach (object value in arrValues)
				{
					cmd.Parameters.AddWithValue("p" + cmd.Parameters.Count, value);
				}
				conn.Open();
				cmd.ExecuteNonQuery();
			}
		}
	}
}
