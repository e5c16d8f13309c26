using System;
using System.Collections;
using System.Threading;

namespace Privitix.Profiling
{
	/// <summary>
	/// Accumulates measurements for one channel. Totals are updated with Interlocked, and new
	/// labels are added under a lock on the label map, so AddMeasure may be called from several
	/// threads.
	/// </summary>
	public class CalcChannel
	{
		private DateTime _dtTimeCreated;
		private double _dblLifeTimeSeconds;
		private string _strName;
		private long _lngChannelTotalTime;
		private int _iChannelCount;
		private Hashtable _htLabelResultsMap = new Hashtable();
		/// <summary>
		/// Append-only array of labels in first-seen order; only the first _iLabelResultsPosition
		/// slots are filled, and it grows by INITIAL_SIZE when the last slot is used.
		/// </summary>
		private LabelResult[] _labelResults = new LabelResult[INITIAL_SIZE];
		/// <summary>
		/// Static readonly fields initialise before any instance field, so the array above sees 100
		/// here, not 0.
		/// </summary>
		private static readonly int INITIAL_SIZE = 100;
		private int _iLabelResultsPosition = 0;

		/// <summary>
		/// Creates a copy of an existing CalcChannel object
		/// </summary>
		/// <param name="strName"></param>
		/// <param name="dtCreated"></param>
		/// <param name="dblLifeTime"></param>
		/// <param name="channelTimeTicks"></param>
		/// <param name="iChannelCount"></param>
		/// <param name="labelResultsMap"></param>
		/// <param name="labelResults"></param>
		/// <param name="labelResultsPosition"></param>
		private CalcChannel(string strName, DateTime dtCreated, double dblLifeTime, long channelTimeTicks, int iChannelCount, Hashtable labelResultsMap, LabelResult[] labelResults, int labelResultsPosition)
		{
			_strName = strName;
			_dtTimeCreated = dtCreated;
			_dblLifeTimeSeconds = dblLifeTime;
			_lngChannelTotalTime = channelTimeTicks;
			_iChannelCount = iChannelCount;
			_htLabelResultsMap = labelResultsMap;
			_labelResults = labelResults;
			_iLabelResultsPosition = labelResultsPosition;
		}


		/// <summary>
		/// Conducts an operation similar to that of Interlocked.Exchange except the value is 
		/// only exchanged if the current value is less than the comparand.
		/// N.B.: This is NOT the same as the CompareExchange method.  If the value in location is
		/// 		less than the comparand then the new value is loaded and the method returns true, 
		/// 		otherwise the method returns false.
		/// 	If another thread changes the value between the read and the exchange, the
		/// 	exchange is retried up to maxSpins times.
		/// </summary>
		private static bool InterlockedExchangeIfGreaterThan(ref long location, long comparison, long newValue, int maxSpins)
		{
			// Read the current value atomically
			long oldValue = Interlocked.Read(ref location);
			int i = 0;
			do {
				oldValue = location;
				if (!(oldValue < comparison)) return false;
				/* Since location was read before the comparison there is a chance that 
				 * another thread has come along and replaced the value stored in location 
				 * since then, in which case the comparison is no longer valid. So...*/
				if (Interlocked.CompareExchange(ref location, newValue, oldValue) != oldValue) {
					/* ... location has this new value and we must extract oldValue again, otherwise 
					 * another thread may pass the below If statement on the strength of a false latch */
					continue;
				}
				return true;
			} while (i++ < maxSpins) ;
			// Reached only after maxSpins failed exchanges, and still reports true even though no
			// value was stored.
			return true;
		}

		/// <summary>
		/// Profiling on the given name (channel)
		/// </summary>
		/// <param name="strChannel">Name of profiling channel</param>
		public CalcChannel(string strChannel)
			: this(strChannel, 0)
		{
		}

		/// <summary>
		/// Profiling on the given name (channel)
		/// </summary>
		/// <param name="strChannel">Name of profiling channel</param>
		/// <param name="dblLifeTime">Specifies a life time for the channel in seconds. Use 0 for an open-ended time</param>
		public CalcChannel(string strChannel, double dblLifeTime)
		{
			// Creation time is UTC; ChannelLifeTime measures against DateTime.UtcNow, so both must
			// stay on UTC.
			_dtTimeCreated = DateTime.UtcNow;
			_strName = strChannel;
			_lngChannelTotalTime = 0;
			// A value of 0 or less means open-ended: the lifetime is then the time elapsed since
			// creation.
			_dblLifeTimeSeconds = dblLifeTime;
		}

		public void AddMeasure(MeasureChannel mc)
		{
			Interlocked.Add(ref _lngChannelTotalTime, mc.Time.Ticks);
			Interlocked.Increment(ref _iChannelCount);

			// Unlocked fast path; the lookup is repeated under the lock because another thread may
			// add the same label in between.
			LabelResult lr = (_htLabelResultsMap[mc.Label]) as LabelResult;
			if (lr == null) {
				using (Threading.TimedLock lck = Threading.TimedLock.Lock(_htLabelResultsMap)) {
					if (!_htLabelResultsMap.ContainsKey(mc.Label)) {
						// The first measure of a label is stored in the new LabelResult itself
						// (count 1), which is why this branch returns without calling Add.
						LabelResult newLR = new LabelResult(mc.Label, mc.Time, this);
						_labelResults[_iLabelResultsPosition] = newLR;
						_htLabelResultsMap[mc.Label] = newLR;
						// Grows as soon as the last slot is filled, so the next index always
						// exists. Example: at capacity 100, after writing index 99 the array grows
						// to 200.
						if (_iLabelResultsPosition == _labelResults.Length-1) {
							LabelResult[] arr = new LabelResult[_labelResults.Length + INITIAL_SIZE];
							Array.Copy(_labelResults, arr, _labelResults.Length);
							_labelResults = arr;
						}
						// Incremented only after the array and map hold the entry, so readers
						// copying up to this position only see filled slots.
						_iLabelResultsPosition++;
						return;
					} else {
						// Another thread added the label between the unlocked lookup and taking
						// the lock.
						lr = (LabelResult)_htLabelResultsMap[mc.Label];
					}
				}
			}

			lr.Add(mc.Time);
		}

		/// <summary>
		/// Name of the channel
		/// </summary>
		public string Name
		{
			get
			{
				return _strName;
			}
		}

		/// <summary>
		/// The accumulated time of the profiled time
		/// </summary>
		public TimeSpan TotalChannelTime
		{
			get
			{
				return new TimeSpan(Interlocked.Read(ref _lngChannelTotalTime));
			}
		}

		/// <summary>
		/// Total count
		/// </summary>
		public int TotalCount
		{
			get
			{
				// Read without Interlocked; an int read is atomic, though it may lag behind
				// concurrent increments.
				return _iChannelCount;
			}
		}

		/// <summary>
		/// The life time of the profiling channel object
		/// </summary>
		public TimeSpan ChannelLifeTime
		{
			get
			{
				TimeSpan tsLifeTime = TimeSpan.Zero;
				if (_dblLifeTimeSeconds > 0) {
					tsLifeTime = TimeSpan.FromSeconds(_dblLifeTimeSeconds);
				} else {
					// Open-ended channel: the value changes on every read, so counts per minute
					// and usage drift while reporting.
					tsLifeTime = new TimeSpan(DateTime.UtcNow.Ticks - _dtTimeCreated.Ticks);
				}
				return tsLifeTime;
			}
		}

		/// <summary>
		/// Gets the count per minute for the channel life time
		/// </summary>
		public double TotalCountPerMinute
		{
			get
			{
				double dblChannelLifeTimeMinutes = ChannelLifeTime.TotalMinutes;
				// Avoid Division by zero
				if (dblChannelLifeTimeMinutes == 0.0)
					return 0.0;

				// Example: 120 measures over 4 minutes of lifetime give 30.0.
				return _iChannelCount / dblChannelLifeTimeMinutes;
			}
		}

		/// <summary>
		/// Gets the channel time usage
		/// </summary>
		public double TimeUsage
		{
			get
			{
				double dblTimeUsage = 0d;
				// Avoid Division by zero
				if (TotalChannelTime.TotalMilliseconds != 0.0) {
					// Fraction of the lifetime spent inside measures; with overlapping measures
					// from several threads it can exceed 1.0. The guard tests the total time, not
					// the lifetime.
					dblTimeUsage = TotalChannelTime.TotalMilliseconds / this.ChannelLifeTime.TotalMilliseconds;
				}
				return dblTimeUsage;
			}
		}

		/// <summary>
		/// Gets the creation date of this object
		/// </summary>
		public DateTime CreatedDate
		{
			get
			{
				return _dtTimeCreated;
			}
		}

		/// <summary>
		/// Gets the results of the different labels
		/// </summary>
		public LabelResult[] Results
		{
			get
			{
				// Snapshot of the position first; labels added afterwards are not included in the
				// copy.
				int iCount = _iLabelResultsPosition;
				if (iCount == 0)
					return new LabelResult[] { };

				LabelResult[] arr = new LabelResult[iCount];
				Array.Copy(_labelResults, arr, arr.Length);
				return arr;
			}
		}

		public CalcChannel Clone()
		{
			int iLabelResultsPosition = _iLabelResultsPosition;
			// Values are taken one after another, not as one atomic snapshot, so counts and totals
			// can differ slightly from the label results.
			long lngChannelTotalTime = Interlocked.Read(ref _lngChannelTotalTime);
			int iChannelCount = _iChannelCount;

			Hashtable htLabelResultsMap = new Hashtable();
			LabelResult[] sourceResults = _labelResults;
			LabelResult[] labelResults = new LabelResult[sourceResults.Length];

			CalcChannel clone = new CalcChannel
				(
					_strName,
					_dtTimeCreated,
					_dblLifeTimeSeconds,
					lngChannelTotalTime,
					iChannelCount,
					htLabelResultsMap,
					labelResults,
					iLabelResultsPosition
				);

			for (int i = 0; i < iLabelResultsPosition; i++) {
				LabelResult lr = sourceResults[i].CopyFor(clone);
				labelResults[i] = lr;
				htLabelResultsMap[lr.Label] = lr;
			}

			return clone;

		}

		/// <summary>
		/// A label result containing information about the label
		/// </summary>
		public class LabelResult
		{
			private string _strLabel;
			private int _iCount;
			private long _tsTime;
			private long _tsMax;
			private DateTime _dtCreated;
			private CalcChannel _calcChannel;
			private DateTime _lastActivity;


			/// <summary>
			/// A label result containing information about the label
			/// </summary>
			/// <param name="strLabel">Label name</param>
			/// <param name="tsTime">Label time</param>
			public LabelResult(string strLabel, TimeSpan tsTime, CalcChannel cc)
				: this(strLabel, 1, tsTime.Ticks, DateTime.UtcNow, DateTime.UtcNow, cc)
			{
			}


			internal LabelResult CopyFor(CalcChannel cc)
			{
				LabelResult copy = new LabelResult(_strLabel, _iCount, Interlocked.Read(ref _tsTime), _dtCreated, _lastActivity, cc);
				copy._tsMax = Interlocked.Read(ref _tsMax);
				return copy;
			}

			private LabelResult(string strLabel, int iCount, long tsTime, DateTime dtCreated, DateTime dtLastActivity, CalcChannel cc)
			{
				_lastActivity = dtLastActivity;
				_dtCreated = dtCreated;
				this._strLabel = strLabel;
				this._iCount = iCount;
				this._tsTime = tsTime;
				this._tsMax = tsTime;
				this._calcChannel = cc;
			}

			/// <summary>
			/// Gets the last timestamp of last activity
			/// 
			/// Added to avoid evaluation of LabelLifeTime. By comparing the LastActivity
			/// to an external DateTime object you avoid the need to call the DateTime.UtcNow
			/// method by n times, which adds very little overhead/time. You may, however,
			/// call DateTime.UtcNow once and then reference resulting DateTime object to get
			/// a less skewed result for the for each LabelResult in the selection of objects.
			/// </summary>
			public DateTime LastTimeStamp
			{
				get
				{
					return _lastActivity;
				}
			}

			/// <summary>
			/// Gets the label
			/// </summary>
			public string Label
			{
				get { return _strLabel; }
			}

			/// <summary>
			/// Gets the number of counted timestamps
			/// </summary>
			public int Count
			{
				get { return _iCount; }
			}

			/// <summary>
			/// Gets the accumulated time of the label
			/// </summary>
			public TimeSpan Time
			{
				get { return new TimeSpan(Interlocked.Read(ref _tsTime)); }
			}

			/// <summary>
			/// Gets the maximum time
			/// </summary>
			public TimeSpan MaxTime
			{
				get
				{
					return new TimeSpan(Interlocked.Read(ref _tsMax));
				}
			}

			/// <summary>
			/// Gets the average time
			/// </summary>
			public TimeSpan AvgTime
			{
				get
				{
					// Count starts at 1 through the public constructor, so the division by zero
					// does not occur for entries made by AddMeasure.
					return new TimeSpan(this.Time.Ticks / Count);
				}
			}

			/// <summary>
			/// Gets the count per minute for the channel life time
			/// </summary>
			public double CountPerMinute
			{
				get
				{
					// Despite the variable name, this holds milliseconds; it is converted to
					// minutes below.
					double dblChannelLifeTimeMinutes = _calcChannel.ChannelLifeTime.TotalMilliseconds;
					// Avoid division by zero
					if (dblChannelLifeTimeMinutes == 0)
						return 0;

					return _iCount / (dblChannelLifeTimeMinutes / 1000.0 / 60.0);
				}
			}

			public double Usage
			{
				get
				{
					double dblUsage = 0D;
					long lngTime = Interlocked.Read(ref _tsTime);
					if (lngTime != 0) {
						// Share of the channel lifetime used by this label. Example: 3 s of label
						// time over a 60 s lifetime gives 0.05.
						dblUsage = (double)lngTime / (double)_calcChannel.ChannelLifeTime.Ticks;
					}
					return dblUsage;
				}
			}

			public TimeSpan LabelLifeTime
			{
				get
				{
					// Recomputes from DateTime.UtcNow on every read; LastTimeStamp avoids that
					// cost.
					return new TimeSpan(DateTime.UtcNow.Ticks - _dtCreated.Ticks);
				}
			}

			/// <summary>
			/// Add more time to label
			/// </summary>
			/// <param name="timeToAdd"></param>
			public void Add(TimeSpan timeToAdd)
			{
				long ticks = timeToAdd.Ticks;
				Interlocked.Increment(ref _iCount);
				Interlocked.Add(ref _tsTime, ticks);
				// Plain write, not Interlocked; with concurrent adds, the last writer wins.
				_lastActivity = DateTime.UtcNow;
				long max = Interlocked.Read(ref _tsMax);
				// Another thread may raise _tsMax between the read and the exchange, so a smaller
				// value can overwrite a larger one.
				if (ticks > max) Interlocked.Exchange(ref _tsMax, ticks);
			}
		}
	}
}
