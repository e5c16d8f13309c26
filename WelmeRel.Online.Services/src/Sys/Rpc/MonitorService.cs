/*
 * Publishes monitoring calls as JSON-RPC methods in the "Monitor" namespace. Most calls create a
 * MonitorFacade for the caller's session, forward the application id, and wrap object results for
 * serialization. The three queue methods time thread-pool latency directly by queuing a work item
 * that signals an event and measuring the wait. Install and Upgrade both schedule a recurring
 * stats task when the previously installed version is at or below a fixed threshold.
 */
using System;
using Privitix.Directory;
using Privitix.Reflection;
using System.Net.Mail;
using Privitix.Serialization;
using Privitix.Scheduling;
using Privitix.Scheduling.Triggers;
using Jayrock.JsonRpc;
using WelmeRel.Online.Net.Http.Rpc;

using WelmeRel.Online.Services.Sys.Bags;

namespace WelmeRel.Online.Services.Sys.Rpc
{
    [Loadable(Description = "Monitor Service")]
	public class MonitorService : RpcHandler
	{
        public override string Namespace {
			get { return "Monitor"; }
		}

		[JsonRpcMethod]
		public bool IsRunning(int appId) {
			return new MonitorFacade((int)SessionID).IsRunning(appId);
		}


		[JsonRpcMethod]
		public bool SetSSEAsyncWrite(int appId, bool async) {
			return new MonitorFacade((int)SessionID).SetSSEAsyncWrite(appId, async);
		}

		[JsonRpcMethod]
		public int SetSpinCount(int appId, int count) {
			return new MonitorFacade((int)SessionID).SetSpinCount(appId, count);
		}

		[JsonRpcMethod]
		public SerializationWrapper GetPushStats(int appId) {
			return new SerializationWrapper(new MonitorFacade((int)SessionID).GetPushStats(appId));
		}

		[JsonRpcMethod]
		public SerializationWrapper GetThreadStats(int appId) {
			return new SerializationWrapper(new MonitorFacade((int)SessionID).GetThreadStats(appId));
		}

		[JsonRpcMethod]
		public SerializationWrapper GetRoundTripDispatcherStats(int appId) {
			return new SerializationWrapper(new MonitorFacade((int)SessionID).GetRoundTripDispatcherStats(appId));
		}

		[JsonRpcMethod]
		public SerializationWrapper TestRoundTripDispatcherQueueTime(int appId) {
			return new SerializationWrapper(new MonitorFacade((int)SessionID).TestRoundTripDispatcherQueueTime(appId));
		}

		[JsonRpcMethod]
		public SerializationWrapper GetRpcDispatcherStats(int appId) {
			return new SerializationWrapper(new MonitorFacade((int)SessionID).GetRpcDispatcherStats(appId));
		}

		[JsonRpcMethod]
		public double QueueSafe(int appId) {
			DateTime start = DateTime.UtcNow;
			var evt = new System.Threading.AutoResetEvent(false);
			// Elapsed time covers queuing plus the start of the work item. If the item does not
			// run within 30 seconds, WaitOne times out and the result is about 30000 ms, which
			// looks the same as a real delay of that length.
			System.Threading.ThreadPool.QueueUserWorkItem((s) => {
				evt.Set();
			});
			evt.WaitOne(30 * 1000);
			return (DateTime.UtcNow - start).TotalMilliseconds;
		}

		[JsonRpcMethod]
		public double QueueUnsafe(int appId) {
			DateTime start = DateTime.UtcNow;
			var evt = new System.Threading.AutoResetEvent(false);
			// UnsafeQueueUserWorkItem does not capture the caller's execution context, so the
			// difference from QueueSafe reflects the cost of that capture.
			System.Threading.ThreadPool.UnsafeQueueUserWorkItem((s) => {
				evt.Set();
			}, null);
			evt.WaitOne(30 * 1000);
			return (DateTime.UtcNow - start).TotalMilliseconds;
		}

		[JsonRpcMethod]
		public double QueueTime(int appId, int shard) {
			DateTime start = DateTime.UtcNow;
			var evt = new System.Threading.AutoResetEvent(false);
			System.Threading.ThreadPool.UnsafeQueueUserWorkItem((s) => {
				evt.Set();
			}, null);
			evt.WaitOne(30 * 1000);
			return (DateTime.UtcNow - start).TotalMilliseconds;
		}

		public override void Install(Privitix.Reflection.LoadableType loadableType)
		{
			// Install and Upgrade both pass the prior and new versions to _doUpdate. The Version
			// constructor throws if OldVersion is null or malformed.
			_doUpdate(new Version(loadableType.OldVersion), new Version(loadableType.Version));
		}

		public override void Upgrade(Privitix.Reflection.LoadableType loadableType)
		{
			_doUpdate(new Version(loadableType.OldVersion), new Version(loadableType.Version));
		}

		private void _doUpdate(Version oldVersion, Version version) { 
			if(oldVersion <= new Version("4.0.0.5177")) {
				// Executes a stats task every 15 minute to save stats.
				TaskDescription taskDesc = new TaskDescription("Stats Monitor", "Monitor", typeof(MonitorTask));
				// The interval is 15 * 60 * 1000 = 900000 ms, measured from the current UTC time.
				IntervalTrigger trigger = new IntervalTrigger(15 * 60 * 1000, DateTime.UtcNow, 0, true);
				// Scheduling happens only on this version path, so running Install again with a
				// newer OldVersion adds no second task.
				new SchedulerManager().GetDefaultScheduler().Schedule(taskDesc, trigger);
			}
		}
	}
}
