/*
 * Supplies the report-mode script objects: a context with day-boundary flags and an adjustable
 * daily distance, and a tracker that marks each track point as run, idle or parked.
 * ReportExposable owns one of each and, per message, either loads both (reporting) or only records
 * the rule name (live), where their getters throw. TripIdleExposable reads a track's fat point
 * ranges once when a new track id arrives. On every later message it moves an index forward and
 * classifies the point by binary search over those range bounds. State, previous state, change
 * flag and start time persist across calls, so each track's messages must arrive in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Privitix.Message;

namespace WelmeRel.Online.Scripting
{
	/// <summary>
	/// Values are fixed by Load; until then the flags are false and distance reads the TestDistance
	/// placeholder.
	/// </summary>
	public class ReportContextExposable : Exposable
	{
		//**** member variables ********/
		bool m_bFirstInDay = false;
		bool m_bLastInDay = false;
		bool m_bFirstValidInDay = false;
		bool m_bLastValidInDay = false;
		/// <summary>
		/// Placeholder so distance and setDistance work before Load replaces it with the caller's
		/// accumulator.
		/// </summary>
		WelmeRel.Online.Message.IExposedDistance m_distance = new TestDistance();
		/// <summary>
		/// Stays null until Load, so both endEvent methods need a prior Load.
		/// </summary>
		WelmeRel.Online.Event.ScriptExpression m_scriptExpression = null;

		#region exposables
		[EditorDescription("True for the first message within a day, otherwise false.\r\n\r\nTo test from editor, edit trackPoint.utcTimestamp to a UTC timestamp of an existing track point for the selected user.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public bool isFirstInDay
		{
			get
			{
				return m_bFirstInDay;
			}
		}
		[EditorDescription("True for the last message within a day, otherwise false.\r\n\r\nTo test from editor, edit trackPoint.utcTimestamp to a UTC timestamp of an existing track point for the selected user.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public bool isLastInDay
		{
			get
			{
				return m_bLastInDay;
			}
		}
		[EditorDescription("True for the first valid message within a day, otherwise false.\r\n\r\nTo test from editor, edit trackPoint.utcTimestamp to a UTC timestamp of an existing track point for the selected user.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public bool isFirstValidInDay
		{
			get
			{
				return m_bFirstValidInDay;
			}
		}
		[EditorDescription("True for the last valid message within a day, otherwise false.\r\n\r\nTo test from editor, edit trackPoint.utcTimestamp to a UTC timestamp of an existing track point for the selected user.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public bool isLastValidInDay
		{
			get
			{
				return m_bLastValidInDay;
			}
		}
		[EditorDescription("Accumulated distance within a day. Can be modified using setDistance(value).")]
		public double distance
		{
			get
			{
				return m_distance.CurrentDistance;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Called by ReportExposable.Load only in reporting mode; every field is replaced on each
		/// call.
		/// </summary>
		internal void Load(bool bFirstInDay, bool bLastInDay, bool bFirstValidInDay, bool bLastValidInDay,
			WelmeRel.Online.Event.ScriptExpression se, WelmeRel.Online.Message.IExposedDistance distance)
		{
			m_bFirstInDay = bFirstInDay;
			m_bLastInDay = bLastInDay;
			m_bFirstValidInDay = bFirstValidInDay;
			m_bLastValidInDay = bLastValidInDay;
			m_distance = distance;
			m_scriptExpression = se;
		}
		[EditorDescription("Change value of daily distance.")]
		public void setDistance(double value)
		{
			// Sets the value on the IExposedDistance instance held from Load, or on the
			// placeholder.
			m_distance.CurrentDistance = value;
		}

		[EditorDescription("End event on previous timestamp.")]
		public void endEventOnPrevious(string strNamespace)
		{
			// The namespace must be 1 to 16 characters; a 17-character name throws before the
			// expression is touched.
			if (string.IsNullOrEmpty(strNamespace)) throw new ScriptingException("Namespace cannot be null or empty");
			if (strNamespace.Length > 16)
				throw new ScriptingException("Namespace too long. Maximum 16 characters");
			m_scriptExpression.EndEvent(strNamespace, true);
		}

		[EditorDescription("End event with the previous message.")]
		public void endAllEventsOnPrevious()
		{
			// Delegates to the script expression with no namespace check.
			m_scriptExpression.EndAllEvents(true);
		}
		#endregion
	}

	/// <summary>
	/// In-memory IExposedDistance used as the context's default; its value starts at 0.
	/// </summary>
	public class TestDistance : WelmeRel.Online.Message.IExposedDistance
	{
		#region IExposedDistance Members

		public double CurrentDistance
		{
			get;
			set;
		}

		#endregion
	}

	/// <summary>
	/// Exposed to scripts as 'report'; one instance owns a single context and tripIdle pair reused
	/// for every message.
	/// </summary>
	[TopEditorObject("report")]
	public class ReportExposable : Exposable
	{
		/// <summary>
		/// Set on each Load; when true the context and tripIdle getters throw instead of returning
		/// their objects.
		/// </summary>
		private bool m_bLive = false;
		TripIdleExposable m_tripIdle = null;
		ReportContextExposable m_context = null;
		
		/// <summary>
		/// Rule name used in the live mode error messages
		/// </summary>
		private string m_strRuleName = "";

		public ReportExposable()
		{
			m_tripIdle = new TripIdleExposable();
			m_context = new ReportContextExposable();
		}

		#region public methods
		/// <summary>
		/// In live mode only se.FriendlyName is read, so se must be non-null there. In reporting
		/// mode both children load and m_strRuleName keeps whatever an earlier live call stored.
		/// </summary>
		internal void Load(bool bLive, GateUser user, WelmeRel.Online.Message.GateMessage message, int iTrackInfoID, bool bFirstInDay, bool bLastInDay, bool bFirstValidInDay, bool bLastValidInDay,
			Jint.Native.IGlobal global, WelmeRel.Online.Event.ScriptExpression se, WelmeRel.Online.Message.IExposedDistance distance)
		{
			m_bLive = bLive;
			if (!m_bLive)
			{
				m_tripIdle.Load(user, message, iTrackInfoID, global);
				m_context.Load(bFirstInDay, bLastInDay, bFirstValidInDay, bLastValidInDay, se, distance);
			}
			else
			{
				m_strRuleName = se.FriendlyName;
			}
		}
		#endregion

		#region Exposables
		[EditorDescription("Daily context information. \r\n\r\nThis object is available only in reporting mode.\r\nUsing it in live mode will make the script fail.\r\nTo avoid this, disable the rule and use it only in reporting.")]
		public ReportContextExposable context
		{
			get
			{
				// Checked on each access, so a rule that reads report.context only on some
				// branches fails in live mode only when such a branch runs.
				if (m_bLive)
				{
					throw new ScriptingException("Cannot use report.context in live mode. Disable the rule '" + m_strRuleName + "' to stop getting this error.");
				}

				return m_context;
			}
		}
		[EditorDescription("Trip/idle state information. \r\n\r\nThis object is available only in reporting mode.\r\nUsing it in live mode will make the script fail.\r\nTo avoid this, disable the rule and use it only in reporting.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public TripIdleExposable tripIdle
		{
			get
			{
				if (m_bLive)
				{
					throw new ScriptingException("Cannot use report.tripIdle in live mode. Disable the rule '" + m_strRuleName + "' to stop getting this error.");
				}
					
				return m_tripIdle;
			}
		}
		#endregion
	}

	#region TripIdle
	/// <summary>
	/// One instance follows one track at a time; its fields survive between Load calls and hold the
	/// previous message's classification.
	/// </summary>
	[TopEditorObject("tripIdle")]
	[EditorDescription("trip or idle phase information")]
	public class TripIdleExposable : Exposable
	{
		#region member variables
		GateUser m_user = null;
		Jint.Native.IGlobal m_global = null;
		WelmeRel.Tracks.TrackInfoBag m_trackInfo = new WelmeRel.Tracks.TrackInfoBag();
		WelmeRel.Online.Message.GateMessage m_message = null;
		/// <summary>
		/// Position of the current message in the track, 0 for the first; compared with
		/// m_iTrackPointCount - 1 to find the last message.
		/// </summary>
		int m_iTrackPointIndex = -1;
		/// <summary>
		/// Sorted tick bounds of the idle ranges, flattened as [start0, end0, start1, end1, ...]:
		/// even positions open a range, odd ones close it.
		/// </summary>
		long[] m_lngFPBounds = new long[0];
		bool m_bHasChanged = false;
		/// <summary>
		/// Both states start as 'sleep' and are not reset when a new track begins.
		/// </summary>
		private string m_strCurrentState = "sleep";
		private string m_strPreviousState = "sleep";
		/// <summary>
		/// Number of stored gate messages for the track; -1 until a track is loaded.
		/// </summary>
		private int m_iTrackPointCount = -1;
		/// <summary>
		/// Start of the current state; set to the track's earliest time on a new track and moved
		/// forward by ChangeState.
		/// </summary>
		private DateTime m_start = DateTime.MinValue;

		/// <summary>
		/// Time of the message where the state last changed; ChangeState copies it into m_start on
		/// the next call.
		/// </summary>
		private DateTime? m_dtStartTimeFromNextMessage = null;
		#endregion
		public TripIdleExposable()
		{
		}
		internal void Load(GateUser user, WelmeRel.Online.Message.GateMessage message, int iTrackInfoID, Jint.Native.IGlobal global)
		{
			// Without a track point nothing is updated, so the exposed values still describe the
			// last message that had one.
			if (message.TrackPoint == null)
			{
				// users and GPS message devices have no tracks
				return;
			}

			m_global = global;
			m_user = user;
			m_message = message;

			// Only a positive id different from the held track runs this setup; a zero or negative
			// id, or the same id again, takes the per-message branch with the bounds already held.
			if (iTrackInfoID > 0 && iTrackInfoID != m_trackInfo.ID)
			{
				// first time
				WelmeRel.Tracks.TrackInfoReader reader = new WelmeRel.Tracks.TrackInfoReader();
				m_trackInfo = reader.GetTrackInfoById(new int[] { iTrackInfoID }).First();

				m_start = m_trackInfo.BoundingBox.MinTime;
				m_dtStartTimeFromNextMessage = null;

				WelmeRel.Online.Message.GateMessageReader gmReader = new WelmeRel.Online.Message.GateMessageReader();
				// Counts all stored messages of the track; the count serves only to spot the last
				// message.
				var gmCount = gmReader.GetGateMessageByTrackInfo(iTrackInfoID, DateTime.MinValue, DateTime.MaxValue, false).Count();
				
				m_iTrackPointCount = gmCount;

				// initialize
				#region initialization
				WelmeRel.Tracks.FatPointReader fpReader = new WelmeRel.Tracks.FatPointReader();
				List<Tuple<DateTime, DateTime>> rangeArray = new List<Tuple<DateTime, DateTime>>();
				
				foreach (var fatPoint in new List<WelmeRel.Tracks.FatPoint>(fpReader.LoadByTrackInfoAndTimeSpan(
					m_trackInfo.ID, m_trackInfo.BoundingBox.MinTime, m_trackInfo.BoundingBox.MaxTime)))
				{
					// we don't want the last one. otherwise the end of trip state will be FP_END + 1/lngPerSecond
					if (fatPoint.StartTime == m_trackInfo.BoundingBox.MaxTime)
					{
						continue;
					}

					DateTime startTime;
					if (fatPoint.StartTime < m_trackInfo.BoundingBox.MinTime)
					{
						// this one should not matter, because it should start with a run phase
						startTime = m_trackInfo.BoundingBox.MinTime;
					}
					else
					{
						startTime = fatPoint.StartTime;
					}

					DateTime endTime;
					if (fatPoint.EndTime > m_trackInfo.BoundingBox.MaxTime)
					{
						// trim!. this is the last, will not matter if THIS state is the last, and this can cause a false error if we don't care
						endTime = m_trackInfo.BoundingBox.MaxTime;
					}
					else
					{
						endTime = fatPoint.EndTime;
					}

					// will this happen??? very rare cases, but possible because int tracks are int seconds and FPs are int ticks
					if (startTime == endTime)
						continue;

					// Each kept range is clipped to the track's bounding box and has non-zero
					// length.
					rangeArray.Add(new Tuple<DateTime, DateTime>(startTime, endTime));
				}
				List<long> inter = new List<long>();
				// Merges touching ranges: (10,20),(20,30),(40,50) becomes [10,30,40,50], since the
				// second range starts at the previous end tick 20.
				foreach (var pair in rangeArray)
				{
					if (inter.Count > 0 && inter[inter.Count - 1] == pair.Item1.Ticks)
					{
						inter[inter.Count - 1] = pair.Item2.Ticks;
					}
					else
					{
						inter.Add(pair.Item1.Ticks);
						inter.Add(pair.Item2.Ticks);
					}
				}


				// Sorted order lets UpdateState use Array.BinarySearch on the bounds.
				inter.Sort();
				#endregion

				#region simulate idle & run states

				m_lngFPBounds = inter.ToArray();
				#endregion
				// Classifies the first message; its change flag is then overwritten below.
				UpdateState(m_lngFPBounds, m_message.TrackPoint.UTC.Ticks);
			
				#region set m_bHasChanged
				// used to tell if the first point also be the last because there is
				// only one track point in the time range
				// if this is true, the code should have 2 idle points
				// if this is false, the code should have 1 idle point
				m_bHasChanged = m_iTrackPointCount == 1;
				#endregion
				m_iTrackPointIndex = 0;
			}
			else
			{
				// Each further message moves one position on, so Load must run once per stored
				// message, in time order.
				m_iTrackPointIndex++;

				UpdateState(m_lngFPBounds, m_message.TrackPoint.UTC.Ticks);

				#region set m_bHasChanged
				// The last message always reports a change, whatever UpdateState decided.
				if (m_iTrackPointIndex == m_iTrackPointCount - 1)
				{
					m_bHasChanged = true;
				}
				#endregion
			}
		}

		/// <summary>
		/// check if the point falls within between start and end (ticks) of FatPoints
		/// </summary>
		private void UpdateState(long[] array, long lngCheck)
		{
			// With bounds [100,200,300,400]: 150 inserts at 1 (odd, inside a range), so idle; 250
			// inserts at 2 (even, a gap), so run; 200 is found at 1 (a range end), so run; 300 is
			// found at 2 (a range start), so idle.
			var index = Array.BinarySearch(array, lngCheck);
			if (array.Length == 0 || (index < 0 && (~index == array.Length || ~index == 0 || ~index % 2 == 0)) || (index >= 0 && index % 2 != 0))
				ChangeState("run");
			else
				ChangeState("idle");
		}

		private void ChangeState(string strNewState)
		{
			// The old state is saved before overwriting, and the pending start is applied before a
			// new one is recorded. For run at t0, idle at t10, idle at t20: start becomes t0 at
			// t10 and t10 at t20, so duration is 10 s at both.
			m_strPreviousState = m_strCurrentState;
			m_strCurrentState = strNewState;
			m_bHasChanged = m_strPreviousState != m_strCurrentState;

			if (m_dtStartTimeFromNextMessage.HasValue)
			{
				m_start = m_dtStartTimeFromNextMessage.Value;
				m_dtStartTimeFromNextMessage = null;
			}

			if (m_bHasChanged)
			{
				m_dtStartTimeFromNextMessage = m_message.TrackPoint.UTC;
			}
		}

		#region exposables
		[EditorDescription("Denotes that there is a trip/idle/parked state change at the current track point.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public bool hasChanged
		{
			get
			{
				return m_bHasChanged;
			}
		}

		[EditorDescription("Description of started/current state.\r\nCan be 'run' or 'idle'.\r\n"
			+ "If a variable denoting parked state is used, can also be 'parked'.\r\n"
			+ "Can be 'sleep' in test mode if specified trackPoint.utcTimestamp is not within an existing track.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public string state
		{
			get
			{
				return m_strCurrentState;
			}
		}
		[EditorDescription("State in previous point.\r\nSee description of report.tripIdle.state for more information.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public string previousState
		{
			get
			{
				return m_strPreviousState;
			}
		}
		[EditorDescription("Time elapsed from the start of previous state to current point, in seconds.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public double duration
		{
			get
			{
				// With no loaded message there is nothing to measure, so 0 is returned.
				if (m_message == null)
				{
					return 0;
				}

				return (m_message.TrackPoint.UTC - m_start).TotalSeconds;
			}
		}
		[EditorDescription("Timestamp of the start of previous state.")]
		[CustomEditorInputElement(EditorInputElement.None)]
		public Jint.Native.JsDate start
		{
			get
			{
				// MinValue means no start is known; scripts see null.
				if (m_start == DateTime.MinValue)
				{
					return null;
				}

				return m_global.DateClass.New(m_start);
			}
		}		
		#endregion

		#region public methods
		[EditorDescription("Denote an engine/ignition-like variable that will split the 'idle' state\r\ninto 'idle' (when it is true) and 'parked' (when false) states.")]
		public void useParkedVariable(string strVarName)
		{
			// Does nothing until Load has stored a message with a track point.
			if (m_message == null)
			{
				return;
			}

			var reader = Privitix.Message.MessageFieldReader.GetReader();
			System.Nullable<Privitix.Message.MessageField> field = reader.FindMessageField(strVarName, Privitix.Message.MessageNamespace.GetDefaultNamespace());
			if (!field.HasValue)
			{
				throw new ScriptingException("Variable '" + strVarName + "' does not exist.");
			}
			else if (field.Value.FieldType != typeof(bool))
			{
				throw new ScriptingException("Invalid variable ('" + strVarName + "') specified for calculating parked state. Type must be boolean.");
			}
			// A missing record or record data counts as false, so an idle point with no reading
			// becomes parked.
			var tempMsg = m_message.GetRecordByMessageField(field.Value.ID);
			bool bEngineOn = false;
			if (tempMsg != null && tempMsg.RecordData != null)
				bEngineOn = (bool)m_message.GetRecordByMessageField(field.Value.ID).RecordData.Data;

			// Only idle is split; run points keep their state whatever the variable holds.
			if (m_strCurrentState == "idle" && !bEngineOn)
			{
				// idle state and flag is false => meaning engine is off
				m_strCurrentState = "parked";
			}

			// update has changed state
			m_bHasChanged = m_strCurrentState != m_strPreviousState;
			// This replaces ChangeState's change flag and pending start. Call it on every message:
			// a 'parked' current state becomes the next previous state, and a plain idle would
			// then count as a change.
			if (m_bHasChanged)
			{
				m_dtStartTimeFromNextMessage = m_message.TrackPoint.UTC;
			}
			else
			{
				m_dtStartTimeFromNextMessage = null;
			}
		}
		#endregion
	}
	#endregion
}
