using System.Collections.Generic;
using Privitix.Statistic;
using Xunit;

namespace Privitix.Tests
{
	[Collection("Database")]
	public class UsageStatisticTests
	{
		/// <summary>
		/// Usage statistics (002): a session's usage statistics are stored as key rows and value rows; pushing a number again under
		/// the key adds it to the stored total, a text replaces it.
		/// </summary>
		[Fact]
		public void SessionStatisticIsStoredAndSummed()
		{
			UsageStatistic statistic = new UsageStatistic();
			statistic.LoadBySession(4711);
			statistic.PushValue("PageViews", 2);
			statistic.PushValue("LastPage", "Index.aspx");
			statistic.Update();

			statistic = new UsageStatistic();
			statistic.LoadBySession(4711);
			statistic.PushValue("PageViews", 3);
			statistic.PushValue("LastPage", "Map.aspx");
			statistic.Update();

			UsageStatistic reread = new UsageStatistic();
			reread.LoadBySession(4711);
			Dictionary<string, object> values = new Dictionary<string, object>();
			for (int i = 0; i < reread.Count; i++)
			{
				KeyValuePair<string, StatisticValue> kv = (KeyValuePair<string, StatisticValue>)reread[i];
				values[kv.Key] = kv.Value.Value;
			}
			Assert.Equal(5, values["PageViews"]);
			Assert.Equal("Map.aspx", values["LastPage"]);
		}

		/// <summary>One statistic object loaded for a second session keeps that session's value apart from the first's.</summary>
		[Fact]
		public void SecondSessionOnSameObjectGetsItsOwnValue()
		{
			UsageStatistic statistic = new UsageStatistic();
			statistic.LoadBySession(4712);
			statistic.PushValue("Logins", 2);
			statistic.Update();
			statistic.LoadBySession(4713);
			statistic.PushValue("Logins", 3);
			statistic.Update();

			UsageStatistic reread = new UsageStatistic();
			reread.LoadBySession(4713);
			Assert.Equal(3, ((KeyValuePair<string, StatisticValue>)reread[0]).Value.Value);
		}

		/// <summary>A session's count is that of its own values, not of every key any session has used.</summary>
		[Fact]
		public void CountIsTheSessionsValues()
		{
			UsageStatistic statistic = new UsageStatistic();
			statistic.LoadBySession(4714);
			statistic.PushValue("Visits", 1);
			statistic.PushValue("Clicks", 1);
			statistic.Update();
			statistic = new UsageStatistic();
			statistic.LoadBySession(4715);
			statistic.PushValue("Visits", 2);
			statistic.Update();

			UsageStatistic reread = new UsageStatistic();
			reread.LoadBySession(4715);
			Assert.Equal(1, reread.Count);
		}
	}
}
