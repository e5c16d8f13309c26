/*
 * Checks that a two-worker scheduler runs an interval-triggered task repeatedly and stops it once
 * canceled. Both tests use one task type whose counter and event are static, so runs from either
 * test reach the same counter and signal.
 */
using System;
using System.Threading;
using Privitix.Scheduling;
using Privitix.Scheduling.Triggers;
using Xunit;

namespace Privitix.Tests
{
	public class SchedulerTests
	{
		public class CountingTask : IScheduledTask
		{
			public static int s_iRuns;
			/// <summary>
			/// Each successful WaitOne consumes one Set, so two waits in a row need two separate
			/// runs.
			/// </summary>
			public static readonly AutoResetEvent Ran = new AutoResetEvent(false);

			public void Execute(ITaskExecutionContext context)
			{
				Interlocked.Increment(ref s_iRuns);
				Ran.Set();
			}
		}

		/// <summary>A repeating interval trigger runs its task on the scheduler's workers, again and again.</summary>
		[Fact]
		public void IntervalTaskFiresRepeatedly()
		{
			using (Scheduler scheduler = new Scheduler("unittest", 2))
			{
				scheduler.Schedule(new TaskDescription("tick", "test", typeof(CountingTask)), new IntervalTrigger(200, DateTime.UtcNow, 0, true), false);
				scheduler.Start();
				Assert.True(CountingTask.Ran.WaitOne(5000));
				Assert.True(CountingTask.Ran.WaitOne(5000));
				// The check is at least two because the counter is never reset and also holds the
				// other test's runs.
				Assert.True(CountingTask.s_iRuns >= 2);
			}
		}

		/// <summary>A canceled repeating task runs at most once more and is then not run again.</summary>
		[Fact]
		public void CanceledRepeatingTaskStops()
		{
			using (Scheduler scheduler = new Scheduler("unittest-cancel", 2))
			{
				TaskDescription task = new TaskDescription("tock", "test", typeof(CountingTask));
				scheduler.Schedule(task, new IntervalTrigger(200, DateTime.UtcNow, 0, true), false);
				scheduler.Start();
				Assert.True(CountingTask.Ran.WaitOne(5000));
				scheduler.Cancel(task);
				// A run already started at cancel time may still signal. This wait absorbs it, and
				// Reset clears any leftover, so the last wait sees only later runs.
				CountingTask.Ran.WaitOne(1000);
				CountingTask.Ran.Reset();
				Assert.False(CountingTask.Ran.WaitOne(1000));
			}
		}
	}
}
