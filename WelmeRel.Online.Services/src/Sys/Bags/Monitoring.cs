/*
 * Defines serializable statistics bags for push connections and thread pools. PushStats keeps the
 * raw ConnectionStats in an internal list without a Serialize attribute and derives each
 * serialized figure from it when read. LPConnections and SSEConnections filter that list by Type,
 * and the averages, counts and thread totals are computed from those filtered copies. ThreadStats
 * derives busy counts by subtracting the stored counts from their maximums.
 */
using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.Serialization;

namespace WelmeRel.Online.Services.Sys.Bags
{
	[Serialize]
	public class ConnectionStats
	{
        [Serialize]
        public string Type { get; set; }
        [Serialize("id")]
		public string ID { get; set; }
        [Serialize]
        public bool Pooled { get; set; }
        [Serialize]
        public int QueueLength { get; set; }
        [Serialize]
        public long PacketCount { get; set; }
        [Serialize]
        public long MessageCount { get; set; }
		[Serialize]
		public double TimeBetweenSends { get; set; }
		[Serialize]
		public double AvgPacketSize {
			get {
				// Messages per packet, rounded to two places: 7 messages in 2 packets gives 3.5.
				// Zero packets yields 0 instead of NaN or infinity.
				return PacketCount > 0 ? Math.Round((double)MessageCount / (double)PacketCount, 2) : 0;
			}
		}
        [Serialize]
        public double ProcessingTime { get; set; }
        [Serialize]
        public int LastPacketSize { get; set; }
		[Serialize]
		public int ThreadCount { get; set; }
	}

	[Serialize]
	public class PushStats
	{
		public PushStats() {
			Connections = new List<ConnectionStats>();
		}
		/// <summary>
		/// Entries whose Type is neither exactly "LP" nor exactly "SSE" (the match is
		/// case-sensitive) count toward no derived figure.
		/// </summary>
		internal List<ConnectionStats> Connections { get; set; }
		[Serialize]
		public double AvgLPQueueSize {
			get {
				int connSize = LPConnections.Count;
				if (connSize > 0) {
					// Mean queue length over the LP connections: queues of 3 and 4 give 3.5. With
					// no LP connections the result is 0.
					return Math.Round((double)LPConnections.Sum(a => a.QueueLength) / (double)connSize, 2);
				}
				return 0;
			}
		}
		[Serialize]
		public double AvgLPQueueSizeNP {
			get {
				// Same average, restricted to connections whose Pooled is false.
				var isPool = LPConnections.Where(a => a.Pooled == false).ToList();
				int connSize = isPool.Count;
				if (connSize > 0) {
					return Math.Round((double)isPool.Sum(a => a.QueueLength) / (double)connSize, 2);
				}
				return 0;
			}
		}
        [Serialize]
        public double AvgSSEQueueSize {
			get {
				int connSize = SSEConnections.Count;
				if (connSize > 0) {
					return Math.Round((double)SSEConnections.Sum(a => a.QueueLength) / (double)connSize, 2);
				}
				return 0;
			}
		}
        [Serialize]
        public double AvgSSEQueueSizeNP {
			get {
				var isPool = SSEConnections.Where(a => a.Pooled == false).ToList();
				int connSize = isPool.Count;
				if (connSize > 0) {
					return Math.Round((double)isPool.Sum(a => a.QueueLength) / (double)connSize, 2);
				}
				return 0;
			}
		}
		[Serialize]
		public int lpThreadsInUse {
			get {
				// Every read filters Connections again, so these totals reflect the list as it is
				// at that moment.
				return LPConnections.Sum(a => a.ThreadCount);
			}
		}
		[Serialize]
		public int sseThreadsInUse {
			get {
				return SSEConnections.Sum(a => a.ThreadCount);
			}
		}
		[Serialize]
		public int totalThreadsInUse {
			get {
				return sseThreadsInUse + lpThreadsInUse;
			}
		}
		[Serialize]
		public int sseCount {
			get {
				return SSEConnections.Count;
			}
		}
		[Serialize]
		public int lpCount {
			get {
				return LPConnections.Count;
			}
		}
		[Serialize("lpConn")]
		public List<ConnectionStats> LPConnections {
			get {
				// Returns a new list on each read, so changes to it do not reach Connections.
				return Connections.Where(a => a.Type == "LP").ToList();
			}
		}

		[Serialize("sseConn")]
		public List<ConnectionStats> SSEConnections {
			get {
				return Connections.Where(a => a.Type == "SSE").ToList();
			}
		}
	}

	[Serialize]
	public class ThreadStats {
		[Serialize]
		public int Worker { get; set; }
		[Serialize]
		public int MaxWorker { get; set; }
		/// <summary>
		/// Worker is treated as the free count, so busy equals maximum minus free: MaxWorker 32
		/// with Worker 30 gives 2.
		/// </summary>
		[Serialize]
		public int Working { get { return MaxWorker - Worker; } }
		[Serialize]
		public int IO { get; set; }
		[Serialize]
		public int MaxIO { get; set; }
		[Serialize]
		public int IOWorking { get { return MaxIO - IO; } }
		[Serialize]
		public int UsedHardwareThreads { get; set; }
		[Serialize]
		public int UsedPoolThreads { get; set; }
	}
}
