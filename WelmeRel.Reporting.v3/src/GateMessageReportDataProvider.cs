/*
 * Turns each user's gate messages (track points plus their field records) into report rows in the
 * report data store, and keeps per-user checkpoints so that only changed periods are reprocessed.
 * It subscribes to user-track-dirty events and marks the user's state dirty in every application
 * the user belongs to. DoProcess asks the coordinator for users one by one and compares the stored
 * end-of-period checkpoint with track dirty status read through the nested reader. Where work is
 * needed it loads messages, runs field scripts and column and resolution pre-runs, then evaluates
 * every message, writes results and saves state; speed queries are rebuilt per user afterwards.
 * DoResolveDataField answers column lookups from the current message, using per-instance caches
 * for field ids, users and child-driver intervals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

using Privitix;
using Privitix.Directory;
using Privitix.Directory.DAO;
using Privitix.DAO;
using Privitix.Geo;
using Privitix.Message;
using Privitix.Profiling;
using Privitix.Serialization;

using NLog;

using WelmeRel.CustomFields;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Scripting;
using WelmeRel.Online.VirtualTrack;
using WelmeRel.Reporting.v3.Diagnostics;
using WelmeRel.Reporting.v3.Provider;
using WelmeRel.Reporting.v3.Provider.Event;
using WelmeRel.Tracks;

using Privitix.ObjectEvent;
using Privitix.Configuration;

using System.Runtime.Remoting;
using WelmeRel.Reporting.v3.Cleanup;
using Privitix.Functional.Linq;

namespace WelmeRel.Reporting.v3
{
	/// <summary>
	/// Marks the provider as loadable and installable, with the description shown when it is
	/// offered for installation.
	/// </summary>
	[Privitix.Reflection.LoadableAttribute(Description = "GateMessages Reporting Provider", Installable = true)]
	public class GateMessageReportDataProvider : ReportDataProvider, Privitix.ObjectEvent.ISubscriber
	{
		/// <summary>
		/// Immutable pair of the latest dirty time stamp and the number of tracks for a user and
		/// period; DateTime.MinValue with a count of 0 is used as the "nothing known" value.
		/// </summary>
		public class TrackDataDirtyStatus
		{
			public TrackDataDirtyStatus	(DateTime dtDirtyTimeStamp, int iTrackCount)
			{
				DirtyTimeStamp = dtDirtyTimeStamp;
				TrackCount = iTrackCount;
			}

			public DateTime DirtyTimeStamp
			{
				get;
				private set;
			}

			public int TrackCount
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Adds the user id and whether any of the user's rows came from the virtual-track branch,
		/// so that one batch query can report many users.
		/// </summary>
		public class DetailedTrackDirtyStatus : TrackDataDirtyStatus
		{
			public DetailedTrackDirtyStatus(int iUserID, DateTime dtDirtyTimeStamp, int iTrackCount, bool bHasVirtualTrack)
				: base(dtDirtyTimeStamp, iTrackCount)
			{
				UserID = iUserID;
				HasVirtualTrack = bHasVirtualTrack;
			}

			public int UserID
			{
				get;
				private set;
			}

			public bool HasVirtualTrack
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Each query method writes its SQL into m_strSQL, and the base Execute reads it back
		/// through GetSqlCommand, so an instance runs one query at a time.
		/// </summary>
		public class TrackDataDirtyStatusReader : DAOReaderBase
		{
			/// <summary>
			/// Returns (MinValue, 0) when the query yields no row; otherwise the first row's values
			/// are used.
			/// </summary>
			public TrackDataDirtyStatus GetTrackDataDirtyStatus(int iUserID, DateTime from, DateTime to)
			{
				var result = new TrackDataDirtyStatus(DateTime.MinValue, 0);

				// Counts the user's own top-level tracks (parent_track_info_id IS NULL) that
				// overlap [from, to): a track ending exactly at from is included, and one starting
				// exactly at to is not.
				string strTrackInfo = "SELECT MAX(ti.dirty_time_stamp) AS dirty_time_stamp, COUNT(ti.track_info_id) AS track_count FROM track_info ti WHERE ti.owner_id = " + iUserID + " AND ti.parent_track_info_id IS NULL AND ti.max_time_stamp >= " + BuildDateTimeString(from) + " AND ti.min_time_stamp < " + BuildDateTimeString(to);
				// Same overlap test for tracks the user appears on as a child through
				// virtual_track_status, checked against the parent track's times.
				string strVirtualTrack = "SELECT MAX(ti.dirty_time_stamp) AS dirty_time_stamp, COUNT(ti.track_info_id) AS track_count FROM virtual_track_status vts JOIN track_info ti ON vts.parent_track_info_id = ti.track_info_id WHERE vts.child_user_id = " + iUserID + " AND ti.max_time_stamp >= " + BuildDateTimeString(from) + " AND ti.min_time_stamp < " + BuildDateTimeString(to);
				// The two branches are combined with MAX and not summed: 3 own tracks and 2
				// virtual ones give a track_count of 3, and the dirty stamp is the later of the
				// two.
				m_strSQL = "SELECT MAX(q1.dirty_time_stamp) AS dirty_time_stamp, MAX(q1.track_count) AS track_count FROM (" + strTrackInfo + " UNION ALL " + strVirtualTrack + ") AS q1";

				// The outer aggregate produces a single row, so the loop reads one row and stops.
				foreach (IDataReader dr in Execute())
				{
					result = new TrackDataDirtyStatus(GetUTCDateTime(dr, "dirty_time_stamp"), GetInteger(dr, "track_count"));
					break;
				}

				return result;
			}

			/// <summary>
			/// An iterator, so m_strSQL is assigned and the query is run only when enumeration
			/// starts; a null or empty id collection yields nothing and runs no query.
			/// </summary>
			public IEnumerable<DetailedTrackDirtyStatus> GetBatchTrackDirtyStatus(ICollection<int> colUserIDs, DateTime from, DateTime to)
			{				
				if (colUserIDs == null || colUserIDs.Count == 0)
				{
					yield break;
				}

				string strTrackInfo = "SELECT ti.owner_id as user_id, MAX(ti.dirty_time_stamp) AS dirty_time_stamp, COUNT(ti.track_info_id) AS track_count, 0 AS has_virtual_track FROM track_info ti WHERE ti.owner_id IN " + BuildWhereInSQLString(colUserIDs) + " AND ti.parent_track_info_id IS NULL AND ti.max_time_stamp >= " + BuildDateTimeString(from) + " AND ti.min_time_stamp < " + BuildDateTimeString(to) + " GROUP BY ti.owner_id";
				string strVirtualTrack = "SELECT vts.child_user_id as user_id, MAX(ti.dirty_time_stamp) AS dirty_time_stamp, COUNT(ti.track_info_id) AS track_count, 1 AS has_virtual_track FROM virtual_track_status vts JOIN track_info ti ON vts.parent_track_info_id = ti.track_info_id WHERE vts.child_user_id IN " + BuildWhereInSQLString(colUserIDs) + " AND ti.max_time_stamp >= " + BuildDateTimeString(from) + " AND ti.min_time_stamp < " + BuildDateTimeString(to) + " GROUP BY vts.child_user_id";
				// Groups the union by user, so each user gets one row; has_virtual_track is 1 when
				// any row came from the virtual branch, and users without tracks in either branch
				// produce no row.
				m_strSQL = "SELECT q1.user_id, MAX(q1.dirty_time_stamp) AS dirty_time_stamp, MAX(q1.track_count) AS track_count, MAX(q1.has_virtual_track) AS has_virtual_track FROM (" + strTrackInfo + " UNION ALL " + strVirtualTrack + ") AS q1 GROUP BY q1.user_id";

				foreach (IDataReader dr in Execute())
				{
					yield return new DetailedTrackDirtyStatus(GetInteger(dr, "user_id"), GetUTCDateTime(dr, "dirty_time_stamp"), GetInteger(dr, "track_count"), GetBool(dr, "has_virtual_track"));
				}
			}

			/// <summary>
			/// Finds the earliest start time of tracks in the application that changed after
			/// dtLastProcessed, or DateTime.MaxValue when none did.
			/// </summary>
			public DateTime GetDirtyFrom(int iApplicationID, List<int> lstUserIDs, DateTime dtPeriodStart,
				DateTime dtPeriodEnd, DateTime dtLastProcessed, int iSearchToleranceDays)
			{
				// When last-processed equals the SQL minimum date, nothing has been processed yet,
				// so the whole period is dirty and no query is run.
				if (SqlDateTime.Equals(dtLastProcessed, SqlDateTime.MinValue)) return dtPeriodStart;

				DateTime result = DateTime.MaxValue;

				// The user filter is added only for a non-empty list; otherwise every user in the
				// application is searched. The period start is moved back by the tolerance: a
				// period starting on day 10 with 3 tolerance days accepts tracks ending on or
				// after day 7.
				string strTrackInfo =
					"SELECT MIN(ti.min_time_stamp) AS time_stamp " +
					"FROM track_info ti " +
					" JOIN user_groups ug ON ug.user_id = ti.owner_id " +
					" JOIN groups g ON g.group_id = ug.group_id " +
					"WHERE " +
					"g.application_id = " + iApplicationID + " " + (lstUserIDs != null && lstUserIDs.Count > 0 ? "AND ti.owner_id IN " + BuildWhereInSQLString(lstUserIDs) + " " : "") +
					"AND ti.parent_track_info_id IS NULL " +
					"AND min_time_stamp < " + BuildDateTimeString(dtPeriodEnd) + " " +
					"AND max_time_stamp >= " + BuildDateTimeString(dtPeriodStart.AddDays(iSearchToleranceDays * -1)) + " " +
					"AND dirty_time_stamp > " + BuildDateTimeString(dtLastProcessed);

				// Applies the same time and dirty tests to parent tracks reached through
				// virtual_track_status, filtering users by child id.
				string strVirtualTrack =
					"SELECT MIN(ti.min_time_stamp) AS time_stamp " +
					"FROM virtual_track_status vts " +
					" JOIN track_info ti ON vts.parent_track_info_id = ti.track_info_id " +
					" JOIN user_groups ug ON ug.user_id = ti.owner_id " +
					" JOIN groups g ON g.group_id = ug.group_id " +
					"WHERE " + 
					"g.application_id = " + iApplicationID + " " + (lstUserIDs != null && lstUserIDs.Count > 0 ? "AND vts.child_user_id IN " + BuildWhereInSQLString(lstUserIDs) + " " : "") +
					"AND min_time_stamp < " + BuildDateTimeString(dtPeriodEnd) + " " +
					"AND max_time_stamp >= " + BuildDateTimeString(dtPeriodStart.AddDays(iSearchToleranceDays * -1)) + " " +
					"AND dirty_time_stamp > " + BuildDateTimeString(dtLastProcessed);

				// MIN over both branches; when neither branch finds a track the value is NULL, and
				// result stays DateTime.MaxValue.
				m_strSQL = "SELECT MIN(q1.time_stamp) AS time_stamp FROM (" + strTrackInfo + " UNION ALL " + strVirtualTrack + ") AS q1";

				foreach (IDataReader dr in Execute())
				{
					if (!IsDBNull(dr, "time_stamp"))
					{
						result = GetUTCDateTime(dr, "time_stamp");
					}
				}

				return result;
			}

			protected override string GetSqlCommand()
			{
				return m_strSQL;
			}
			
			#region Private members
			private string m_strSQL;
			#endregion
		}

		#region ISubscriber Members

		/// <summary>
		/// Reacts only to the track-dirty operation with the matching argument type, and loads this
		/// provider's own settings by subscriber id before it marks anything.
		/// </summary>
		public virtual void OnEvent(int iSubscriberID, IPublisher sender, string strOperation, object arg)
		{
			if (strOperation == UserTrackEventPublisher.USER_TRACK_DIRTY && arg is UserTrackEventPublisher.UserTrackDirtyArgument)
			{
				LoadByID(iSubscriberID);

				var args = (UserTrackEventPublisher.UserTrackDirtyArgument)arg;

				// a user might be driver in multiple accounts. need to make sure that all apps are marked..
				foreach(var app in new ApplicationReader().GetApplicationsByUser(args.UserID))
				{
					OnTrackDirty(app.ID, args);
				}
			}
		}

		/// <summary>
		/// Marks the state dirty under the user id as text, the same form GetStateKey produces, for
		/// the argument's From–To range.
		/// </summary>
		protected virtual void OnTrackDirty(int iApplicationID, UserTrackEventPublisher.UserTrackDirtyArgument trackDirtyArgument)
		{
			SetState(iApplicationID, new string[] { trackDirtyArgument.UserID.ToString() }, trackDirtyArgument.From, trackDirtyArgument.To);
		}

		/// <summary>
		/// Registers this provider for the track-dirty operation from a publisher constructed with
		/// 0.
		/// </summary>
		protected override void RegisterEvents()
		{
			new ObjectEventManager().Subscribe(new UserTrackEventPublisher(0), this, UserTrackEventPublisher.USER_TRACK_DIRTY);
		}

		#endregion
		#region Report

		public override string ProviderTypeDisplayName
		{
			get { return "GateMessages history (track + variables)"; }
		}

		/// <summary>
		/// The default resolution is a FatpointResolution.
		/// </summary>
		public override Resolution DefaultResolution
		{
			get { return new FatpointResolution(); }
		}

		/// <summary>
		/// Builds two query texts that share one select list; they differ only in how one day is
		/// added to [PeriodEnd] in the end-stamp test.
		/// </summary>
		protected override ProviderQuery CreateProviderQuery()
		{
			StringBuilder strbSelectClause = new StringBuilder("SELECT");
			foreach (Column col in Columns)
			{
				// Each column is read from its store slot column and aliased to the column name,
				// so two columns give "SELECT a AS 'X', b AS 'Y',".
				strbSelectClause.AppendFormat(CultureInfo.InvariantCulture, " {0} AS '{1}',", col.ReportDataStoreSlot.ColumnName, col.Name);
			}
			// Drops the trailing comma left by the loop.
			--strbSelectClause.Length;

			StringBuilder strbWhere = new StringBuilder(strbSelectClause.ToString());
			StringBuilder strbWhereEndOfCurrentDay = new StringBuilder(strbSelectClause.ToString());

			// [ApplicationID], [PeriodStart] and [PeriodEnd] are placeholders filled from the
			// parameters added below; the provider id is written in directly.
			strbWhere.Append(" FROM reportv3_data_store LEFT JOIN reportv3_data_store_ext01 ON reportv3_data_store.report_data_store_id = reportv3_data_store_ext01.report_data_store_id WHERE report_data_provider_id = ");
			strbWhere.Append(ID);
			strbWhere.Append(" AND application_id = [ApplicationID]");
			strbWhere.Append(" AND data_time_stamp_start BETWEEN [PeriodStart] AND [PeriodEnd]");
			// Rows may end up to one day after the period end, so a segment starting inside the
			// period and ending the next day is still returned.
			strbWhere.Append(" AND data_time_stamp_end BETWEEN [PeriodStart] AND DATE_ADD([PeriodEnd], INTERVAL 1 DAY)");
			// Non-break rows whose start equals their end are left out; break rows are always
			// kept.
			strbWhere.Append(" AND (true_break = 1 OR (true_break = 0 AND data_time_stamp_start != data_time_stamp_end))");

			strbWhereEndOfCurrentDay.Append(" FROM reportv3_data_store LEFT JOIN reportv3_data_store_ext01 ON reportv3_data_store.report_data_store_id = reportv3_data_store_ext01.report_data_store_id WHERE report_data_provider_id = ");
			strbWhereEndOfCurrentDay.Append(ID);
			strbWhereEndOfCurrentDay.Append(" AND application_id = [ApplicationID]");
			strbWhereEndOfCurrentDay.Append(" AND data_time_stamp_start BETWEEN [PeriodStart] AND [PeriodEnd]");
			strbWhereEndOfCurrentDay.Append(" AND data_time_stamp_end BETWEEN [PeriodStart] AND DATEADD(DAY, 1, [PeriodEnd])");
			strbWhereEndOfCurrentDay.Append(" AND (true_break = 1 OR (true_break = 0 AND data_time_stamp_start != data_time_stamp_end))");

			// Packs both texts into one ProviderQuery, with QueryID from ProviderDAO and the
			// provider name.
			ProviderQuery query = new ProviderQuery(ProviderDAO.QueryID, Name, new Query.QueryTexts(strbWhere.ToString(), strbWhereEndOfCurrentDay.ToString()), false, null);
			query.AddParameter(new QueryReportSqlParameter("ApplicationID", false, typeof(int), "Applications", "Name", "ApplicationID"));
			query.AddParameter(new PeriodReportSqlParameter());

			return query;
		}

		/// <summary>
		/// After the base restore, indexes the saved records by message field id; a later record
		/// with the same id replaces an earlier one.
		/// </summary>
		protected override void RestoreState(State state)
		{
			base.RestoreState(state);

			foreach (GateMessageRecord mr in state.GetRecords())
			{
				m_diRecords[mr.Field.ID] = mr;
			}
		}

		/// <summary>
		/// Does nothing; clearing happens per user inside DoProcess over the range actually
		/// reprocessed.
		/// </summary>
		protected override void PreProcessClear(ReportDataProviderContext context)
		{
		}

		/// <summary>
		/// Processes every user the coordinator hands out, checkpoint by checkpoint, and keeps
		/// going after a user fails so that one error does not stop the run.
		/// </summary>
		protected override void DoProcess(ReportDataProviderContext context)
		{
			// Only the last error is kept; it becomes the inner exception of the summary thrown
			// after all users.
			Exception exAggregatedError = null;
			int iFailedCount = 0;
			int iLastFailed = 0;
			try
			{
				DateTime dtPeriodStart = context.Period.PeriodStart;
				DateTime dtPeriodEnd = context.Period.PeriodEnd;

				IGateMessageReader reader = new FatFreakReader();

				// Collect the records for all users

				int iTotalUsers = Coordinator.NumberOfUsersToProcess;
				int iTotalWork = iTotalUsers * (Coordinator.ExecutionPlan.TotalSegments); // Segments: Time segments, the total number of times this user set is processed (if processing in many steps). Also see ExecutionPlan.
				// Progress offset for the segments already done: 50 users, 3 segments and current
				// segment 2 give total work 150 and offset 50, so user index 7 reports 57.
				int iCurrentWork = iTotalUsers * (Coordinator.ExecutionPlan.CurrentSegment - 1);

				GateUserBag gubUser;
				int iUserIndex = 0;

				while (Coordinator.NextUser(out gubUser, out iUserIndex)) // Process all users 
				{
					int iCurrentUserIndex = iCurrentWork + iUserIndex;
					
					ProfilerManager.Profile("ReportingUser", ToString());

					// Per-user caches are reset here so that messages, field scripts and the
					// script evaluator are loaded again for each user.
					m_iUserID = gubUser.Id;
					m_listFieldScripts = null;
					m_fieldScriptEvaluator = null;
					m_lstMessages = null;
					// Ensures the speed-query dirty marking happens once per user, even when
					// OnEndProcessUser repeats the block.
					bool isUpdateAdded = false;

					// Fetched on the first pass and reused when the block repeats for the same
					// user.
					TrackDataDirtyStatus userTrackstatus = null;

					// Repeats for the same user while OnEndProcessUser returns true.
					do // Actual processing block
					{
						// Notify the provider base that we will process the user:
						using (var h = context.Statistics.AutoProfile("OnBeginProcessUser"))
						{
							if (!OnBeginProcessUser(m_iUserID)) // Derived classes can allow only single interations per user by returning false.
							{
								break;
							}
						}

						// In a do-while, continue jumps to the OnEndProcessUser condition, so a
						// skipped checkpoint still lets a derived class ask for another pass.
						if (!Coordinator.RunCheckpoint(GetStateKey()))
						{
							// Can not run the checkpoint.
                            // This is not fatal - just continue with next checkpoint.
							continue;
						}

						try
						{
							UpdateProgress(iTotalWork, iCurrentUserIndex, "day: " + context.Plan.CurrentSegment + "/" + context.Plan.TotalSegments + " userId: " + m_iUserID, null);

							#region Get checkpoint info
							// The stored end-of-period checkpoint; its ProcessTime and TrackCount
							// decide below whether this user and period need work.
							var stateEnd = LoadEndState(GetStateKey());

							if (userTrackstatus == null)
							{
								// With no status from the coordinator, (MinValue, 0) is used, so
								// only a missing or changed checkpoint can cause processing.
								userTrackstatus = Coordinator.GetTrackStatus(m_iUserID) ?? new TrackDataDirtyStatus(DateTime.MinValue, 0);
							}

							bool bMatch = false;
							bool trackCountChanged = false;
							// A change is counted only when a count was stored before; a
							// checkpoint without TrackCount never counts as changed.
							if ((stateEnd["TrackCount"] != null) && ((int)stateEnd["TrackCount"] != userTrackstatus.TrackCount))
							{
								trackCountChanged = true;
							}
							#endregion

							// Already processed, no tracks now and the same count: only the count
							// is written back and no messages are read.
							if (!stateEnd.IsEmpty && userTrackstatus.TrackCount == 0 && !trackCountChanged)
							{
								var checkpoint = LoadState(GetStateKey());
								checkpoint["TrackCount"] = userTrackstatus.TrackCount;
								WriteState(GetStateKey(), checkpoint);
							}
							else if (dtPeriodStart < GetCleanupTrackDate(context.ApplicationID))
							{
								// outside cleanup range
								// do not process

								if (stateEnd.IsEmpty)
								{
									// if not clean - clean it
									// It has been cleaned in cleanup

									var checkpoint = LoadState(GetStateKey());
									WriteState(GetStateKey(), checkpoint);
								}
							}
							else if (stateEnd.IsEmpty || userTrackstatus.DirtyTimeStamp > stateEnd.ProcessTime || trackCountChanged)
							{
								// Records the cause: Unprocessed without a checkpoint, otherwise
								// Modified for a count change, otherwise Dirty.
								context.Statistics.AddCheckpointInfo(m_iUserID, gubUser.Name, GetStateKey(), dtPeriodStart, userTrackstatus.DirtyTimeStamp, stateEnd.ProcessTime, stateEnd.IsEmpty ? ProcessCause.Unprocessed : trackCountChanged ? ProcessCause.Modified : ProcessCause.Dirty);
								bool bReprocessing = !stateEnd.IsEmpty;
								
								// Set extended start
								DateTime dtModifiedStart;
								// The base CheckCanResume always returns false, so here processing
								// starts at the period start from a freshly loaded state unless a
								// derived class resumes.
								bool bCanResumeState = CheckCanResume(m_iUserID, stateEnd, dtPeriodStart, dtPeriodEnd, out dtModifiedStart);
								if (bCanResumeState)
								{
									// We want to get processed messages & state 1 second before it actually ended,
									// so that IsFirstMessage is correct.
									dtModifiedStart = dtModifiedStart.AddSeconds(1);
								}
								
								// Resume from end state if possible
								State state = bCanResumeState ? stateEnd : LoadState(GetStateKey());
								
								// datareader profiling
								context.Statistics.Profile(StatisticsCollector.ProfileLabels.Load);
								
								// True only when messages are loaded fresh; on repeated passes the
								// already converted list is reused, so field scripts are not run
								// twice.
								bool bAddGhostMsgs = false;
								// Load data from FatFreak and apply field script conversion
								if(m_lstMessages == null)
								{
									// Loads from the resume point, or from the period start, up to
									// the period end.
									m_lstMessages = new List<GateMessage>(reader.GetGateMessageByUser(m_iUserID, bCanResumeState ? dtModifiedStart : dtPeriodStart, dtPeriodEnd, false));
									// Remove overlapping msg
									if (m_lstMessages.Count > 0 && 
										m_lstMessages[m_lstMessages.Count - 1].TrackPoint.UTC == dtPeriodEnd)
									{
										// A last message stamped exactly at the period end is
										// removed; the later loops also skip any such message, so
										// it is not evaluated in this period.
										m_lstMessages.RemoveAt(m_lstMessages.Count - 1);
									}

									bAddGhostMsgs = true;
								}

								OnMessagesLoaded(context, m_lstMessages, m_iUserID, dtPeriodStart, dtPeriodEnd);
								
								context.Statistics.EndProfile(StatisticsCollector.ProfileLabels.Load);

								// With messages, the full evaluation runs; without them, only the
								// stored data for the range is cleared.
								if (m_lstMessages.Count > 0)
								{
									// A fresh record map is filled by RestoreState, after columns
									// and resolutions are reset, so no values carry over from the
									// previous user.
									m_diRecords = new Dictionary<int, GateMessageRecord>();

									context.Variables.CurrentMessage = null;
									ResetColumns();
									ResetResolutions();
									RestoreState(state);

									if (bAddGhostMsgs)
									{
										using (var h = context.Statistics.AutoProfile("Prepare track data"))
										{
											// Fills in records for the raw messages and then
											// applies field scripts; the result replaces the
											// message list.
											m_lstMessages = OnExecuteFieldScripts(GateMessageReader.EmulateMessageRecords(m_lstMessages, null));
										}
									}

									// clear performance
									context.Statistics.Profile(StatisticsCollector.ProfileLabels.Clear);
									// Deletes the end-of-period rows written at the end of the
									// last run, whose ids were kept in state, before the range is
									// rewritten.
									if (state["FalseID"] is long)
									{
										long lFalseID = (long)state["FalseID"];
										if (lFalseID > 0)
										{
											DeleteRecord((long)state["FalseID"]);
										}
									}
									// Does the same for each active fork, whose ids are stored
									// under "<fork>_FalseID".
									foreach (string strForkName in GetActiveForks())
									{
										if (state[strForkName + "_FalseID"] is long)
										{
											DeleteRecord((long)state[strForkName + "_FalseID"]);
										}
									}
									// Deletes stored rows for this user only (DataKeyColumns) over
									// the range about to be rewritten.
									Clear(context.ApplicationID, bCanResumeState ? dtModifiedStart : dtPeriodStart, dtPeriodEnd, DataKeyColumns);
									// Marks the dependent speed queries dirty for this user and
									// period once, so they are rebuilt after processing.
									if (!isUpdateAdded && DailySpeedQueries(context.ApplicationID).Count > 0)
									{
										QueryStateWriter qsw = new QueryStateWriter();
										qsw.SetStateDirty(context.ApplicationID, dtPeriodStart, dtPeriodEnd, m_iUserID, DailySpeedQueries(context.ApplicationID));
										isUpdateAdded = true;
									}
									// clear performance done
									context.Statistics.EndProfile(StatisticsCollector.ProfileLabels.Clear);

									// Resets the per-run context before the first message: there
									// is no next message yet, and the first message is flagged.
									context.Variables.State = state;
									context.Variables.IsReprocessing = bReprocessing;
									context.Variables.NextMessage = null;
									context.Variables.IsFirstMessage = true;

									context.FirstInDay = false;
									context.LastInDay = false;

									context.FirstValidInDay = false;
									context.LastValidInDay = false;

									// restore state of previous serialized track point
									string strPrevTP = Convert.ToString(state["PrevTP"]);
									if (!string.IsNullOrEmpty(strPrevTP))
									{
										try
										{
											TrackPoint trackPoint = Json.Deserialize<TrackPoint>(strPrevTP);
											List<GateMessageRecord> lstGmr = new List<GateMessageRecord>(state.GetRecords());
											context.Variables.PreviousMessage = new GateMessage(trackPoint, lstGmr.ToArray(), trackPoint.UTC, m_iUserID, 0);
										}
										catch (Exception e)
										{
											m_nlog.ErrorException("Failed to deserialize last TrackPoint from state", e);
										}
									}

									state.Clear(); // NextRecord() will insert all old records again.

									// Pre-run over all messages except one at the period end; it
									// stops early when PreEvaluateColumns returns false, and
									// PreRunDone is still called on every column.
									if (Columns.RequirePrerun)
									{
										foreach (GateMessage msg in m_lstMessages)
										{
											if (msg.TrackPoint.UTC == dtPeriodEnd) continue;
				
											context.Variables.CurrentMessage = msg;
											if (!PreEvaluateColumns(Columns, context)) break;
										}

										foreach (Column col in Columns)
										{
											col.PreRunDone();
										}
									}

									// Prerun branched columns (when collecting resolutions)
									if (BranchedColumns != null && BranchedColumns.RequirePrerun)
									{
										foreach (GateMessage msg in m_lstMessages)
										{
											if (msg.TrackPoint.UTC == dtPeriodEnd) continue;
				
											context.Variables.CurrentMessage = msg;
											if (!PreEvaluateColumns(BranchedColumns, context)) break;
										}

										foreach (Column col in BranchedColumns)
										{
											col.PreRunDone();
										}
									}

									// if there has been resolutions defined and at least one of them has some action
									if(Resolutions != null && Resolutions.Count > 0)
									{
										// The pre-run pass is done only if at least one resolution
										// asks for it.
										bool requiresPreRun = new List<Resolution>(Resolutions).Exists(delegate(Resolution res) {
											return res.RequiresPreRun;
										});
										
										if (requiresPreRun) {
											// Process this users messages
											foreach (GateMessage msg in m_lstMessages)
											{
												if (msg.TrackPoint.UTC == dtPeriodEnd)
													continue;

												context.Variables.CurrentMessage = msg;

												// pre-run each resolution, so that it may save state after e.g. the message that caused the rule to go true
												if (!PreRunResolutions(context))
													break;
											}
											
											// Every resolution is told the pre-run has ended,
											// including those that did not need it.
											foreach (var res in Resolutions) {
												res.PreRunDone();
											}
												
										}
									}
									
									// Resolved once per user from the message list; matching below
									// compares the very same TrackPoint objects, so each is
									// flagged on one message.
									TrackPoint firstMessage = null;
									TrackPoint lastMessage = null;

									// One distance column is reused and re-evaluated for each
									// message, then exposed through the context.
									ExposedDistanceColumn distCol = new ExposedDistanceColumn();

									// Taken before the loop, so LastInDay still marks the
									// originally last index even if ghost messages are inserted.
									int iLastMessageIdx = m_lstMessages.Count - 1;

									// Process this users messages
									for (int i = 0; i < m_lstMessages.Count; i++)
									{

										GateMessage msg = m_lstMessages[i];
										context.Variables.CurrentMessage = msg;
										context.Variables.NextMessage = (i + 1 < m_lstMessages.Count) ? m_lstMessages[i + 1] : null;

										// Lets InsertGhostMessage know where to insert.
										m_iCurrentMessageIndex = i;

										if (firstMessage == null)
											firstMessage = DoResolveDataField(new DataField("FirstValid", typeof(TrackPoint))) as TrackPoint;

										if (lastMessage == null)
											lastMessage = DoResolveDataField(new DataField("LastValid", typeof(TrackPoint))) as TrackPoint;

										// With a single valid point, first and last are the same
										// object, and this branch wins, so LastValidInDay stays
										// false.
										if (firstMessage == msg.TrackPoint)
										{
											context.FirstValidInDay = true;
											context.LastValidInDay = false;
										}
										else if (lastMessage == msg.TrackPoint)
										{
											context.FirstValidInDay = false;
											context.LastValidInDay = true;
										}
										else
										{
											context.FirstValidInDay = false;
											context.LastValidInDay = false;
										}

										context.FirstInDay = (i == 0);
										context.LastInDay = (i == iLastMessageIdx);

										distCol.EvaluateDistance(new DataFieldResolver(ResolveDataField));
										context.Distance = distCol;

										// A false return skips the message entirely, including the
										// PreviousMessage and IsFirstMessage updates.
										if (!OnMsgEvaluate(context, context.Variables.CurrentMessage, m_iUserID)) continue;

										Resolution currentResolution = null;
										// Results are written here only when a resolution fired
										// and it is managed; unmanaged resolutions handle their
										// own output.
										bool bResolved = EvaluateResolutions(context, out currentResolution);

										if(bResolved) {
											
											if(currentResolution != null && !currentResolution.Unmanaged) {
												CollectAndWriteResults(context, true, false);
											}
										}

										// Columns are evaluated only while no unmanaged resolution
										// is active.
										if(!HasUnmanagedResolution) {
											EvaluateColumns(context);
										}

										OnMsgEvaluated(context, context.Variables.CurrentMessage, m_iUserID);

										context.Variables.PreviousMessage = msg;
										context.Variables.IsFirstMessage = false;
									}

									// Stores the latest record of each field, so the next period
									// can restore it.
									state.SaveRecords(m_diRecords.Values);

									if (context.Variables.CurrentMessage != null &&
										context.Variables.CurrentMessage.TrackPoint != null)
									{
										try
										{
											// The last evaluated track point is saved as JSON, so
											// the next run can rebuild PreviousMessage; a failure
											// is only logged.
											state["PrevTP"] = Json.ToJson(context.Variables.CurrentMessage.TrackPoint);
										}
										catch (Exception e)
										{
											m_nlog.ErrorException("Failed to serialize last TrackPoint to state", e);
										}
									}

									SaveState(state);

									// Set to 0 after SaveState and before the comparison, so the
									// match check does not see the previous run's id.
									state["FalseID"] = 0L;

									bMatch = !stateEnd.IsEmpty && stateEnd.Match(state);
									
									// If state didnt change and reprocessing, treat it as a normal process (a.k.a no false fork)
									if (!(bMatch && bReprocessing != false)
										|| context.Plan.CurrentSegment == context.Plan.TotalSegments)
									{
										if(context.Variables.CurrentMessage != null)
										{
											// Finish up the rule checker (so that it gets checked for pending delayed rules)
											state["FalseID"] = CollectAndWriteResults(context, false, true);
											foreach (string strForkName in GetActiveForks())
											{
												state[strForkName + "_FalseID"] = CollectAndWriteResults(context, false, true, strForkName);
											}
										}
									}
								}
								else
								{
									Clear(context.ApplicationID, bCanResumeState ? dtModifiedStart : dtPeriodStart, dtPeriodEnd, DataKeyColumns);
									if (!isUpdateAdded && DailySpeedQueries(context.ApplicationID).Count > 0)
									{
										QueryStateWriter qsw = new QueryStateWriter();
										qsw.SetStateDirty(context.ApplicationID, dtPeriodStart, dtPeriodEnd, m_iUserID, DailySpeedQueries(context.ApplicationID));
										isUpdateAdded = true;
									}
									
									// Without messages the loaded state is compared unchanged with
									// the checkpoint.
									bMatch = !stateEnd.IsEmpty && stateEnd.Match(state); // Equal states
								}
								
								if (bMatch)
								{
									// Same state as before: the checkpoint is only touched.
									TouchState(GetStateKey());
								}
								else if (!stateEnd.IsEmpty) // state for end of period exists
								{
									// The state changed and the period lies before today (UTC), so
									// the next day is marked dirty, since its input state differs:
									// a period ending on day 10 dirties day 11.
									if (dtPeriodEnd < DateTime.UtcNow.Date)
									{
										// We can pull it further back in time, and also get some end of day effect if necessary.

										DateTime dtNewEnd = dtPeriodEnd.AddDays(1); // Next day we will process.
										SetNextStateDirty(GetStateKey(), dtNewEnd);

										// When the next day lies beyond the plan's last end, the
										// execution plan is extended to cover it.
										if (dtNewEnd > Coordinator.ExecutionPlan.LastEnd)
										{
											Coordinator.IncrementExecutionPlan();
										}
									}
								}

								// Update track count
								state["TrackCount"] = userTrackstatus.TrackCount;
								WriteState(GetStateKey(), state);
							}
							else if (!stateEnd.IsEmpty)
							{
								// Not dirty and already processed: the checkpoint is only touched.
								TouchState(GetStateKey());
							}

							PersistState(GetStateKey());
						}
						catch (Exception e)
						{
							// Logs and counts the failure and remembers the user; the do-while
							// then asks OnEndProcessUser whether to repeat.
							m_nlog.ErrorException(e.GetType().ToString(), e);
							m_nlog.Error("Error processing Report Provider {0} for user {1}", this, m_iUserID);
							context.Statistics.AddCheckpointError(m_iUserID, GetStateKey(), dtPeriodStart, e);
							exAggregatedError = e;
							iFailedCount++;
							iLastFailed = m_iUserID;
						}
					}
					while (OnEndProcessUser(m_iUserID)); // OnEndProcessUser can cause iterations if it returns true.

					#region process speed queries
					// Runs after all passes for the user, outside the per-checkpoint try, and is
					// skipped for the last user that failed.
					try
					{
						if (DailySpeedQueries(context.ApplicationID).Count > 0)
						{
							if (m_iUserID != iLastFailed)
							{
								SpeedQueryDataStore sqds = new SpeedQueryDataStore();
								QueryStateWriter qsw = new QueryStateWriter();
								// Loads query state for this user and period, then keeps only the
								// speed queries marked dirty at the period end.
								qsw.LoadByQueries(context.ApplicationID, dtPeriodStart, dtPeriodEnd, m_iUserID, DailySpeedQueries(context.ApplicationID));
								List<int> listDirtyQueryIDs = qsw.GetDirtyQueries(dtPeriodEnd, DailySpeedQueries(context.ApplicationID));
								List<SpeedQuery> listCurrentQueries = DailySpeedQueries(context.ApplicationID).FindAll(delegate(SpeedQuery dsq) { return listDirtyQueryIDs.Contains(dsq.ID); });
								foreach (SpeedQuery q in listCurrentQueries)
								{
									string strProfileName = "Speed query [" + q.Name + "]";
									try
									{
										context.Statistics.Profile(strProfileName);
										// Clears the query's table for this user and period,
										// writes new rows and marks the query clean; if one query
										// fails, it stays dirty and the next is tried.
										sqds.ClearTable(q.Name, q.Version, context.ApplicationID, dtPeriodStart, dtPeriodEnd, m_iUserID);
										sqds.AddRows(q.Process(context.ApplicationID, dtPeriodStart, dtPeriodEnd, m_iUserID));
										sqds.Update();
										qsw.SetStateClean(dtPeriodEnd, q);
										qsw.Update();
									}
									catch
									{
										m_nlog.Error("Failed to proceess SpeedQuery: {0}. Continue with next one.", q.Name);
									}
									finally
									{
										context.Statistics.EndProfile(strProfileName);
									}
								}
							}
						}
					}
					catch (Exception e)
					{
						m_nlog.Error("Speed query processing failed for user {1}", this, m_iUserID);
						m_nlog.ErrorException(e.GetType().ToString(), e);
						context.Statistics.AddCheckpointError(m_iUserID, GetStateKey(), dtPeriodStart, e);
						exAggregatedError = e;
						iFailedCount++;
					}
					#endregion


					ProfilerManager.EndProfile("ReportingUser");
				}

				// Failures from checkpoints and from speed queries both add to the count given in
				// the message.
				if (iFailedCount > 0)
				{
					throw new ReportingProcessException(string.Format("Process failed for {0} of {1} users.", iFailedCount, iTotalUsers), false, exAggregatedError);
				}
			}
			catch (Exception e)
			{
				// Logs and rethrows any error, including the summary exception above.
				m_nlog.ErrorException(e.GetType().ToString(), e);
				m_nlog.Error("Error processing report data");
                throw e;
			}
		}

		/// <summary>
		/// This is the current message (when evaluating record set)
		/// </summary>
		protected int CurrentMessageIndex
		{
			get
			{
				return m_iCurrentMessageIndex;
			}
		}

		/// <summary>
		/// Inserts a message right after the current one when there is a next message and the new
		/// one is earlier than it, so the list stays in time order: with current 10:00:00 and next
		/// 10:00:30, a message at 10:00:10 goes between them and is evaluated in the next
		/// iteration.
		/// </summary>
		protected void InsertGhostMessage(GateMessage message)
		{
			if (CurrentMessageIndex + 1 < m_lstMessages.Count && 
				message.TrackPoint.UTC < m_lstMessages[CurrentMessageIndex + 1].TrackPoint.UTC)
			{
				m_lstMessages.Insert(CurrentMessageIndex + 1, message);

				if (m_lstGhostMessages == null)
				{
					m_lstGhostMessages = new List<GateMessage>();
				}

				m_lstGhostMessages.Add(message);
			}
		}

		/// <summary>
		/// Removes each inserted ghost from the message list and drops the tracking list, so the
		/// next insertion starts a new one.
		/// </summary>
		protected void RemoveGhostMessages()
		{
			if (m_lstGhostMessages != null)
			{
				foreach (var m in m_lstGhostMessages)
				{
					m_lstMessages.Remove(m);
				}

				m_lstGhostMessages.Clear();
				m_lstGhostMessages = null;
			}
		}

		/// <summary>
		/// Never resumes here; derived classes may return true with a resume time, which DoProcess
		/// moves forward by one second.
		/// </summary>
		protected virtual bool CheckCanResume(int iUserID, State stateEnd, DateTime dtStart, DateTime dtEnd, out DateTime dtResumeFrom)
		{
			dtResumeFrom = DateTime.MinValue;

			return false;
		}

		/// <summary>
		/// The earlier of two dirty starts: tracks changed since the last processing, and
		/// speed-query checkpoints. The speed-query state is read only when the track start lies
		/// after the period start; for example, no dirty tracks (MaxValue) and a dirty speed query
		/// on day 12 give day 12.
		/// </summary>
		protected override DateTime GetDirtyFrom(int iApplicationID, List<int> lstUserIDs, DateTime dtPeriodStart, DateTime dtPeriodEnd,
			DateTime dtLastProcessed, int iSearchToleranceDays)
		{
			DateTime dtStart1 = new TrackDataDirtyStatusReader().GetDirtyFrom(iApplicationID,
				lstUserIDs, dtPeriodStart, dtPeriodEnd, dtLastProcessed, iSearchToleranceDays);

			DateTime dtStart2 = DateTime.MaxValue;

			if (dtStart1 > dtPeriodStart)
			{
				dtStart2 = new QueryStateReader().GetDirtyFromCheckpoint(iApplicationID, dtPeriodEnd, lstUserIDs, DailySpeedQueries(iApplicationID));
			}

			return dtStart1 < dtStart2 ? dtStart1 : dtStart2;
		}

		/// <summary>
		/// Reads dirty status for a single user and period.
		/// </summary>
		protected virtual TrackDataDirtyStatus GetDirtyTimeStamp(int iUserID, DateTime start, DateTime end)
		{
			return new TrackDataDirtyStatusReader().GetTrackDataDirtyStatus(iUserID, start, end);
		}

		private DateTime m_dtCleanupDate = DateTime.MinValue;

		private bool m_bIsCleanupDateChecked = false;

		/// <summary>
		/// Looks up the cleanup date once per provider instance by creating the cleanup info type
		/// by name. The flag is set before the attempt, so a failure is not retried; the date then
		/// stays MinValue, and no period starts before it, so the cleanup branch in DoProcess is
		/// never taken.
		/// </summary>
		protected virtual DateTime GetCleanupTrackDate(int iApplicationID)
		{
			if (!m_bIsCleanupDateChecked)
			{
				m_bIsCleanupDateChecked = true;

				try
				{
					ObjectHandle oh = Activator.CreateInstance("WelmeRel.Reporting.v3.Cleanup", "WelmeRel.Reporting.v3.Cleanup.CleanupInfo");

					if (oh != null)
					{
						var o = oh.Unwrap();
						var c = o as ICleanupInfoBinding;
						
						if (c != null)
						{
							m_dtCleanupDate = c.GetCleanupTrackDate(iApplicationID);
						}
					}
				}
				catch (Exception e)
				{
					m_nlog.ErrorException("Could not get cleanup date", e);
				}
			}

			return m_dtCleanupDate;
		}

		public override StateKey StateKeyColumns
		{
			get { return StateKey.User; }
		}

		/// <summary>
		/// The key is the user id in decimal, which GetUserIDFromKey parses back.
		/// </summary>
		protected virtual string GetStateKey()
		{
			return m_iUserID.ToString();
		}

		/// <summary>
		/// Turns a checkpoint key back into a user id; null throws ArgumentNullException, and
		/// anything that is not an Int32 throws ArgumentException.
		/// </summary>
		protected override int GetUserIDFromKey(string key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("Checkpoint key is null.");
			}

			int i;
			if(Int32.TryParse(key, out i))
			{
				return i;
			}

			throw new ArgumentException("Invalid checkpoint key: " + key);
		}

		#region Variables needed to resume track info when resuming processing

		/// <summary>
		/// Limits Clear to rows of the current user.
		/// </summary>
		internal override IEnumerable<KeyValuePair<string, object>> DataKeyColumns
		{
			get { return new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("UserID", m_iUserID) }; }
		}

		#endregion

		/// <summary>
		/// A span during which a child user drove on a parent track; both ends are inclusive in the
		/// lookups.
		/// </summary>
		struct IDPerInterval {
			public DateTime Start;
			public DateTime End;
			public int ChildUserID;
		}

		#region Public methods

		/// <summary>
		/// Returning false skips processing of this user.
		/// </summary>
		public virtual bool OnBeginProcessUser(int iUserID)
		{
			return true;
		}

		/// <summary>
		/// Returning true runs the processing block again for the same user.
		/// </summary>
		public virtual bool OnEndProcessUser(int iUserID)
		{
			return false;
		}

		#endregion


		#region Protected methods

		/// <summary>
		/// Called after loading, with the loaded or reused list, before any evaluation; it may
		/// change the list.
		/// </summary>
		protected virtual void OnMessagesLoaded(ReportDataProviderContext context, List<GateMessage> messages, int iUserID, DateTime from, DateTime to)
		{

		}


		/// <summary>
		/// Returning false skips evaluation of this message.
		/// </summary>
		protected virtual bool OnMsgEvaluate(ReportDataProviderContext context, GateMessage msg, int iUserID)
		{
			return true;
		}


		/// <summary>
		/// Called after the message was evaluated, before it becomes PreviousMessage.
		/// </summary>
		protected virtual void OnMsgEvaluated(ReportDataProviderContext context, GateMessage msg, int iUserID)
		{

		}

		#endregion


		#region Private members

		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// These variables are necessary for save state for pattern check reporting provider
		/// </summary>
		private Dictionary<int, GateMessageRecord> m_diRecords = new Dictionary<int, GateMessageRecord>();
        
		/// <summary>
		/// The user being processed; per-user lookups and data resolution read it.
		/// </summary>
		private int m_iUserID = 0;

		/// <summary>
		/// Cached result of Provides, built on first use.
		/// </summary>
		private DataField[] m_arrSupportedFields = null;


		/// <summary>
		/// Built on the first call and then kept: later calls return the same list, whatever
		/// application id they pass.
		/// </summary>
		private List<SpeedQuery> m_listDailySpeedQueries = null;
		/// <summary>
		/// Find Reports with (v2) speed queries
		/// </summary>
		/// <returns></returns>
		private List<SpeedQuery> DailySpeedQueries(int iApplicationID)
		{
			if (m_listDailySpeedQueries == null)
			{
				// Get all queries referenced from reports
				List<Query> lstReportQueries = new List<Query>();

				// Collects each distinct query used by the application's reports, comparing by ID.
				foreach (Report report in new ReportReader().GetByApplication(iApplicationID))
				{
					if (lstReportQueries.Exists(delegate(Query q) { return q.ID == report.Query.ID; }))
						continue;

					lstReportQueries.Add(report.Query);
				}

				// Get all sql queries
				List<SpeedQuery> lstTotalDsq = new List<SpeedQuery>();

				foreach (Query q in lstReportQueries)
				{
					// Gathers the daily speed sub-queries of those queries, also de-duplicated by
					// ID.
					foreach (Query dsq in Privitix.Collections.Enumerable.FindAll(q.GetSubQueries(), delegate(Query q2) { return q2 is DailySpeedQuery; }))
					{
						if (lstTotalDsq.Exists(delegate(SpeedQuery q2) { return q2.ID == dsq.ID; }))
							continue;

						lstTotalDsq.Add((SpeedQuery)dsq);
					}
				}

				// Create lst with dependent queries of this object
				m_listDailySpeedQueries = new List<SpeedQuery>();

				// Keeps only this provider's dependent daily speed queries that some report
				// actually uses.
				foreach (Query q in CreateProviderQuery().GetDependentQueries())
				{
					DailySpeedQuery dsq = q as DailySpeedQuery;

					if (dsq == null)
						continue;

					if (lstTotalDsq.Exists(delegate(SpeedQuery q2) { return q2.ID == dsq.ID; }))
						m_listDailySpeedQueries.Add(dsq);
				}
			}

			return m_listDailySpeedQueries;
		}

		/// <summary>
		/// Caches TrackInfoID to the intervals of child drivers on that track
		/// </summary>
		private Dictionary<int, List<IDPerInterval>> m_dicTrackInfoListChildDriverInInterval = new Dictionary<int, List<IDPerInterval>>();

		/// <summary>
		/// Raw list of GateMessages (unfiltered data) from FatFreak
		/// </summary>
		private List<WelmeRel.Online.Message.GateMessage> m_lstMessages = null;

		/// <summary>
		/// List of GateMessages used while extracting driver on track mode
		/// </summary>
		private List<WelmeRel.Online.Message.GateMessage> m_lstGhostMessages = null;

		/// <summary>
		/// Keeps track of index of currect item in m_lstMessages
		/// </summary>
		private int m_iCurrentMessageIndex = -1;

		/// <summary>
		/// Caches message field names to IDs
		/// </summary>
		private Dictionary<string, int> m_diMessageFieldNameToID = new Dictionary<string, int>();

		/// <summary>
		/// Per-instance user cache, shared by the user and child-user lookups.
		/// </summary>
		private Dictionary<int, WelmeRel.Online.GateUser> m_userCache = new Dictionary<int, GateUser>();

		private FieldScriptEvaluator m_fieldScriptEvaluator = null;

		private List<MessageFieldDictionaryScript> m_listFieldScripts = null;

		/// <summary>
		/// Configured thread count, read once from site settings.
		/// </summary>
		private int? _scriptThreads = null;
		#endregion
		#endregion
		#region Public methods

		/// <summary>
		/// Only available during DoProcess
		/// </summary>
		protected FieldScriptEvaluator FieldScriptEvaluator
		{
			get
			{
				// Created on first use with its own engine, not the shared one; DoProcess resets
				// it for each user.
				if (m_fieldScriptEvaluator == null)
				{
					m_fieldScriptEvaluator = new FieldScriptEvaluator();
					m_fieldScriptEvaluator.UseSharedEngine(false);
				}

				return m_fieldScriptEvaluator;
			}
		}

		protected List<MessageFieldDictionaryScript> FieldScriptsList
		{
			get
			{
				// Built once per user and cached; DoProcess resets it per user.
				if (m_listFieldScripts == null)
				{
					int iUserID = m_iUserID;

					GateUser userBag = GetGateUser(m_iUserID);

					// For drivers, the driver may be owned by another user
					if (userBag != null && userBag.IsDriver && m_lstMessages != null && m_lstMessages.Count > 0)
					{
						GateMessage msg = m_lstMessages.Find(delegate(GateMessage _msg) { return _msg.ParentUserID > 0; });

						if (msg != null)
							iUserID = msg.ParentUserID;
					}

					m_listFieldScripts = FieldScriptEvaluator.GetFieldScriptsByUser(iUserID);
				}

                return m_listFieldScripts;
			}
		}

		/// <summary>
		/// Runs field scripts unless none apply or the scripts can be skipped. A setting of 1 runs
		/// them sequentially, 0 or less picks min(ceil(cores × 0.75), 4) threads, and larger values
		/// are used as given: 8 cores give 6, capped to 4; 2 cores give 2.
		/// </summary>
		protected virtual List<GateMessage> OnExecuteFieldScripts(IEnumerable<GateMessage> messages)
		{
			List<MessageFieldDictionaryScript> lstFieldScript = FieldScriptsList;

			if (lstFieldScript.Count > 0 && !CanSkipFieldScripts())
			{
				if (ScriptThreads == 1)
					return FieldScriptEvaluator.Run(messages, lstFieldScript).ToList();

				if (ScriptThreads <= 0)
				{
					int scriptThreads = Math.Min((int)Math.Ceiling((Environment.ProcessorCount * 75) / 100.0), 4);
					var listMessages2 = messages.ToList();
					return FieldScriptEvaluator.RunInParallel(listMessages2, lstFieldScript, scriptThreads);
				}

				var listMessages = messages.ToList();

				return FieldScriptEvaluator.RunInParallel(listMessages, lstFieldScript, ScriptThreads);

			}
			// Return messages as they are, to avoid field scripts being re-run
			return messages.ToList();
		}

		/// <summary>
		/// A missing setting means 1 (sequential); a present value is converted with
		/// Convert.ToInt32.
		/// </summary>
		private int ScriptThreads
		{
			get
			{
				if (!_scriptThreads.HasValue)
				{
					var settings = new Privitix.Directory.SiteSettings();
					settings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);

					object value = settings.GetValue("ReportingScriptThreads");
					
					_scriptThreads= value == null ? 1 : Convert.ToInt32(value);
				}

				return _scriptThreads.Value;
			}
		}

		/// <summary>
		/// Scripts can be skipped only when no EventRuleResolution is configured and no column
		/// reads a field that a script writes, with names compared case-insensitively.
		/// </summary>
		protected bool CanSkipFieldScripts()
		{
			bool bResult = true;
			// Match all columns to all scripts. if any script and columns match return false. (since this columns would most likely be messed up after re-run of field scripts).
			// Also check if any resolutions with actions are configured (used to check for EventRule resolutions only, but all resolutions with actions are checked because
			// resolutions in user track report are of multiple kinds (checkpoint etc.) and are derived from EventRuleResolution. (As of july 11, 2011))
			foreach (Resolution res in Resolutions)
			{
				if (res is Provider.Event.EventRuleResolution)
				{
					bResult = false;
					return bResult;
				}
			}

			List<MessageFieldDictionaryScript> lstFieldScript = FieldScriptsList;
			if (lstFieldScript.Count > 0)
			{

				foreach (Column col in Columns)
				{
					if (lstFieldScript.Exists(delegate(MessageFieldDictionaryScript _scriptItem) { return (String.Compare(_scriptItem.OutMessageField.Name, col.DataField.Name, true) == 0); }))
					{
						bResult = false;
						break;
					}
				}
			}
			return bResult;
		}

		#endregion

		#region Report resolving

		/// <summary>
		/// Ids of 0 or less return null and are not cached. Each id is loaded at most once per
		/// instance; a UserNotFoundException is swallowed and that lookup is cached too.
		/// </summary>
		protected WelmeRel.Online.GateUser GetGateUser(int iUserID)
		{
			GateUser user = null;

			if (iUserID > 0)
			{
				if (!m_userCache.TryGetValue(iUserID, out user))
				{
					try
					{
						user = new GateUser();
						user.LoadByID(iUserID);
					}
					catch (Privitix.Directory.DAO.UserNotFoundException)
					{

					}

					m_userCache[iUserID] = user;
				}
			}

			return user;
		}

		/// <summary>
		/// Built once: base fields plus the message fields of the namespace plus fixed fields,
		/// sorted case-insensitively by name; duplicate names are not removed.
		/// </summary>
		public override DataField[] Provides
		{
			get
			{
				if (m_arrSupportedFields == null)
				{
					List<DataField> lst = new List<DataField>(base.Provides);

					MessageFieldReader reader = new MessageFieldReader();

					foreach (MessageField mf in reader.GetMessageFieldByNamespace(MessageNamespace.WELMEREL_SERVER_NAMESPACE))
					{
						lst.Add(new DataField(mf.Name, mf.FieldType));
					}

					lst.Add(new DataField("UTC", typeof(DateTime)));
					lst.Add(new DataField("UserID", typeof(int)));
					lst.Add(new DataField("GateMessage", typeof(GateMessage)));
					lst.Add(new DataField("TrackPoint", typeof(TrackPoint)));
					lst.Add(new DataField("Address", typeof(Location)));
					lst.Add(new DataField("AdministrativeAreaName", typeof(Location)));
					lst.Add(new DataField("CityName", typeof(Location)));
					lst.Add(new DataField("CountryName", typeof(Location)));
					lst.Add(new DataField("PointOfInterest", typeof(Location)));
					lst.Add(new DataField("PostalCodeNumber", typeof(Location)));
					lst.Add(new DataField("StreetName", typeof(Location)));
					lst.Add(new DataField("SubAdministrativeAreaName", typeof(Location)));
					lst.Add(new DataField("Latitude", typeof(double)));
					lst.Add(new DataField("Longitude", typeof(double)));
					lst.Add(new DataField("Altitude", typeof(double)));
					lst.Add(new DataField("Heading", typeof(double)));

					lst.Sort(delegate(DataField a, DataField b) { return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase); });

					m_arrSupportedFields = lst.ToArray();
				}

				return m_arrSupportedFields;
			}
		}

		/// <summary>
		/// Adds a UserID value column to the base defaults; a new list is returned on each call.
		/// </summary>
		public override IList<Column> DefaultColumns
		{
			get
			{
				List<Column> lst = new List<Column>(base.DefaultColumns);

				lst.Add(new ValueColumn("UserID", "", new DataField("UserID", typeof(int))));

				return lst;
			}
		}
		#endregion

		#region Data resolving

		/// <summary>
		/// Returns null when there is no current message. Checks by name come before checks by
		/// type, so FirstValid and LastValid, although TrackPoint fields, return the first and last
		/// valid points and not the current one. Other TrackPoint or GateMessage fields return the
		/// current point or message.
		/// </summary>
		protected override object DoResolveDataField(DataField field)
		{
			object obResult = null;

			try
			{
				if (Context.Variables.CurrentMessage != null)
				{
					if (field.Name == "UserID")
					{
						obResult = m_iUserID;
					}
					else if (field.Name == "UTC")
					{
						obResult = Context.Variables.CurrentMessage.TrackPoint.UTC;
					}
					else if (field.Name == "FirstValid")
					{
						TrackPoint tpr = null;
						// Falls back to the first message's point when no point is valid;
						// LastValid below falls back to the last message.
						if (m_lstMessages != null && m_lstMessages.Count > 0)
						{
							tpr = m_lstMessages[0].TrackPoint;
							for (int i = 0; i < m_lstMessages.Count; i++)
							{
								if (m_lstMessages[i].TrackPoint.Valid)
								{
									tpr = m_lstMessages[i].TrackPoint;
									break;
								}
							}
						}
						obResult = tpr;
					}
					else if (field.Name == "LastValid")
					{
						TrackPoint tpr = null;
						if (m_lstMessages != null && m_lstMessages.Count > 0)
						{
							tpr = m_lstMessages[m_lstMessages.Count - 1].TrackPoint;
							for (int i = m_lstMessages.Count - 1; i > -1; i--)
							{
								if (m_lstMessages[i].TrackPoint.Valid)
								{
									tpr = m_lstMessages[i].TrackPoint;
									break;
								}
							}
						}
						obResult = tpr;
					}
					else if (field.Name == "Messages")
					{
						// Returns the live message list, which ghost inserts can still change.
						return m_lstMessages;
					}
                    else if (field.DataType == typeof(TrackPoint))
					{
						obResult = Context.Variables.CurrentMessage.TrackPoint;
					}
					else if (field.DataType == typeof(GateMessage))
					{
						obResult = Context.Variables.CurrentMessage;
					}
					else if (field.Name == "GateUser")
					{
						obResult = GetGateUser(m_iUserID);
					}
					else if (field.Name == "ChildGateUser")
					{
						GateUser userParent = GetGateUser(m_iUserID);

						// For a non-driver, the child driver is found from virtual track
						// intervals; 0 means none and yields null.
						if (userParent != null && !userParent.IsDriver)
						{
							int childUserId = m_GetChildUserIDFromDriverTrack(Context.Variables.CurrentMessage);
							
							return childUserId == 0 ? null : GetGateUser(childUserId);
						}

						// For a driver, the parent user of the message is returned.
						if (userParent != null)
							obResult = GetGateUser(Context.Variables.CurrentMessage.ParentUserID);
					}
					else if (field.Name == "Latitude")
					{
						obResult = Context.Variables.CurrentMessage.TrackPoint.Position.Latitude;
					}
					else if (field.Name == "Longitude")
					{
						obResult = Context.Variables.CurrentMessage.TrackPoint.Position.Longitude;
					}
					else if (field.Name == "Altitude")
					{
						obResult = Context.Variables.CurrentMessage.TrackPoint.Position.Altitude;
					}
					else if (field.Name == "Heading")
					{
						obResult = Context.Variables.CurrentMessage.TrackPoint.Velocity.Heading;
					}
					else
					{
						// Other fields come from the message record; when no record exists, or it
						// was not made by a script, a matching field script is run on this message
						// alone, and its first output replaces the value.
						GateMessageRecord record = m_GetMessageField(field.Name, Context.Variables.CurrentMessage);

						if (record != null)
						{
							obResult = record.RecordData.Data;
						}

						if (record == null || (record != null && !record.ScriptGenerated))
						{
							foreach (MessageFieldDictionaryScript mfds in FieldScriptsList)
							{
								if (string.Compare(mfds.OutMessageField.Name, field.Name, StringComparison.InvariantCultureIgnoreCase) == 0)
								{
									List<GateMessageRecord> lstRecords = FieldScriptEvaluator.Run(Context.Variables.CurrentMessage.Records, new MessageFieldDictionaryScript[] { mfds }, Context.Variables.CurrentMessage.TrackPoint, m_iUserID);

									if(lstRecords.Count > 0)
									{
										obResult = lstRecords[0].RecordData.Data;
									}

									break;
								}
							}
						}
					}

					// Speed falls back to ground speed when neither a record nor a script gave a
					// value and the point is valid.
					if (obResult == null && field.Name == "Speed")
					{
						if (Context.Variables.CurrentMessage.TrackPoint.Valid)
						{
							obResult = Context.Variables.CurrentMessage.TrackPoint.Velocity.GroundSpeed;
						}
					}
				}
			}
			catch (Exception e)
			{
				m_nlog.ErrorException(e.GetType().ToString(), e);

				if (Context != null && Context.Variables != null)
				{
					m_nlog.Error("Error resolving field: {0} m_gmCurrent: {1}", field, Context.Variables.CurrentMessage);
				}
				// Logs the field and the current message, then rethrows.
				throw e;
			}

			return obResult;
		}

		/// <summary>
		/// Caches field name to field id. The first lookup searches by name, and if the message
		/// lacks the field, stores the id from the default namespace (or 0 for unknown). For
		/// example, a missing "X" defined as 17 is cached as 17, and later messages use
		/// GetRecordByMessageField(17); an id of 0 always yields null.
		/// </summary>
		private GateMessageRecord m_GetMessageField(string strName, GateMessage message)
		{
			int iFieldID;
			if (!m_diMessageFieldNameToID.TryGetValue(strName, out iFieldID))
			{
				GateMessageRecord result = message.GetRecord(strName);

				if (result != null)
				{
					m_diMessageFieldNameToID[strName] = result.Field.ID;
				}
				else
				{
					MessageField? mf = MessageFieldReader.GetReader().FindMessageField(strName, MessageNamespace.GetDefaultNamespace());

					m_diMessageFieldNameToID[strName] = (mf == null) ? 0 : mf.Value.ID;
				}

				return result;
			}

			if (iFieldID > 0)
			{
				return message.GetRecordByMessageField(iFieldID);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Finds the child user driving the track at this message's time, using intervals cached
		/// per track. On first sight of a track, it runs virtual-track post-processing for the
		/// distinct dirty child users over the plan range, then reads the intervals. A cached track
		/// with no matching interval gives 0.
		/// </summary>
		private int m_GetChildUserIDFromDriverTrack(GateMessage gateMessage)
		{
			int result = 0;

			List<IDPerInterval> intervals;

			if (m_dicTrackInfoListChildDriverInInterval.TryGetValue(gateMessage.TrackInfoID, out intervals))
			{
				int currentInterval = intervals.FindIndex(x => x.Start <= gateMessage.TrackPoint.UTC && x.End >= gateMessage.TrackPoint.UTC);
				if (currentInterval != -1)
				{
					result = intervals[currentInterval].ChildUserID;
					return  result;
				}
			}
			else
			{
				intervals = new List<IDPerInterval>();
				List<int> lstChildUserIDs = new List<int>();
				foreach (var v in new VirtualTrackStatusReader().GetDirtyByParentTrack(gateMessage.TrackInfoID))
				{
					// Each child id is passed to post-processing only once.
					if (!lstChildUserIDs.Contains(v.ChildUserID))
						lstChildUserIDs.Add(v.ChildUserID);
				}

				if (lstChildUserIDs.Count > 0)
				{
					FatFreakPostProcessor postProcessor = (FatFreakPostProcessor)GatePostProcessorFactory.GetFactory().GetPostProcessor(typeof(FatFreakPostProcessor));
					VirtualTrackPostProcessor virtualTrackPP = new VirtualTrackPostProcessor(postProcessor.ID);
					virtualTrackPP.Process(lstChildUserIDs, Context.Plan.Start, Context.Plan.End);
				}

				VirtualTrackInfoReader virtualTrackInfoReader = new VirtualTrackInfoReader();
				foreach (var v in virtualTrackInfoReader.GetVirtualTrackInfoByParent(gateMessage.TrackInfoID))
				{
					intervals.Add(new IDPerInterval { Start = v.StartTime, End = v.EndTime, ChildUserID = v.ChildUserID });
					if (v.StartTime <= gateMessage.TrackPoint.UTC && v.EndTime >= gateMessage.TrackPoint.UTC)
					{
						result = v.ChildUserID;
					}
				}

				// Cached even when empty, so later messages on the track do not repeat the
				// post-processing.
				m_dicTrackInfoListChildDriverInInterval.Add(gateMessage.TrackInfoID, intervals);
			}

			return result;
		}

		#endregion
	}
}
