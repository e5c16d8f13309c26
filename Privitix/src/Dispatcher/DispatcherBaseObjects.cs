/*
 * Serializable snapshots of dispatcher load: timing results from queue tests, plus each worker's
 * queue length, average, median and busy flag, with totals across workers.
 */
using System;
using System.Collections.Generic;
using System.Web.Services;
using Privitix.Serialization;

namespace Privitix.Dispatcher
{

	[Serialize]
	public class DispatcherQueueTimeStats
	{
		[Serialize]
		public double Time { get; set; }
		[Serialize]
		public int Length { get; set; }
	}

	[Serialize]
	public class DispatcherStats
	{
		public DispatcherStats()
		{
			Workers = new List<DispatcherWorker>();
		}

		[Serialize]
		public int WorkerCount { get { return Workers.Count; } }

		[Serialize]
		public List<DispatcherWorker> Workers { get; private set; }

		[Serialize]
		public Int32 Max
		{
			// Largest current queue length among the workers, or 0 when there are none.
			get
			{
				var ret = 0;
				foreach (var worker in Workers)
				{
					ret = Math.Max(worker.QueueLength, ret);
				}
				return ret;
			}
		}
		[Serialize]
		public double Average
		{
			// Mean of the workers' averages, rounded to two decimals, and 0 without workers; for
			// example, averages 1 and 2 give 1.5.
			get
			{
				double iTotal = 0;
				foreach (var worker in Workers)
				{
					iTotal += worker.Average;
				}
				return WorkerCount == 0 ? 0 : Math.Round(iTotal / WorkerCount, 2);
			}
		}

		[Serialize]
		public double AverageMedian
		{
			// Same as Average, but taken over the workers' medians.
			get
			{
				double iTotal = 0;
				foreach (var worker in Workers)
				{
					iTotal += worker.Median;
				}
				return WorkerCount == 0 ? 0 : Math.Round(iTotal / WorkerCount, 2);

			}
		}
	}

	[Serialize]
	public class DispatcherWorker
	{
		[Serialize]
		public int WorkerID { get; set; }
		[Serialize]
		public int QueueLength { get; set; }
		[Serialize]
		public double Average { get; set; }
		[Serialize]
		public double Median { get; set; }

		[Serialize]
		public bool IsWorking { get; set; }
	}
}
