/*
 * Rebuilds a child user's virtual "_driver" track from the messages of the parent tracks it was
 * linked to. Process runs each user in its own transaction and logs and skips any user whose
 * processing throws. For a user with a dirty period, m_ProcessUser updates the status rows' clean
 * counts and reads every message of the linked parent tracks. It sorts them by time and replays
 * them through each parent's event evaluator. New, Pending and Finished stages open, extend and
 * close segments on one VirtualTrackRecorder, with start and end entries written to the
 * post-processor log. The track, user and application caches are kept on the instance, so they
 * carry over from one user to the next.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.VirtualTrack.DAO;
using Privitix.DAO;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;
using WelmeRel.Tracks.DAO;
using WelmeRel.Online.Event;
using WelmeRel.Online.DriverID;
using Privitix.Geo;
using Privitix.Directory;
using NLog;

namespace WelmeRel.Online.VirtualTrack
{
    public class VirtualTrackPostProcessor
    {
        private int m_iPostProcessorID = -1;
        private TrackPostProcessorLog m_log = null;
        /// <summary>
        /// Filled by m_GetTrackInfo. m_GetParentTrackInfoID searches only this cache, so parent
        /// tracks must be loaded through it, as the status loop does, before replay begins.
        /// </summary>
        private Dictionary<int, TrackInfo> m_dctTrackInfoCache = null;
        private Dictionary<int, GateUser> m_dctUserCache = null;
        private Dictionary<int, Application> m_dctApplicationCache = null;
        
        

        public VirtualTrackPostProcessor(int iPostProcessorID)
        {
            m_iPostProcessorID = iPostProcessorID;
        }

        /// <summary>
        /// m_log is fetched once per call and shared by every user processed in it.
        /// </summary>
        public void Process(List<int> lstUserID, DateTime dtFrom, DateTime dtTo)
        {
            m_log = TrackPostProcessorLog.GetTrackPostProcessorLog(m_iPostProcessorID);

            foreach (int iUserID in lstUserID)
            {
                // Commit is reached only when m_ProcessUser returns, so an exception leaves that
                // user's transaction uncommitted. The exception is logged and the loop moves on to
                // the next user.
                try
                {
                    using (AutoTransaction autoTransaction = new AutoTransaction())
                    {
                        m_ProcessUser(iUserID, dtFrom, dtTo);
                        autoTransaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException(string.Format("Unable to process virtual tracks for user {0}.", iUserID), ex);
                }
            }
        }

        private void m_ProcessUser(int iUserID, DateTime dtFrom, DateTime dtTo)
        {
            VirtualTrackStatusReader reader = new VirtualTrackStatusReader();

            // Exits early unless the status reader reports this child's period as dirty.
            if (!reader.IsPeriodDirty(iUserID, dtFrom, dtTo))
            {
                return;
            }
            
            List<VirtualTrackStatusBag> lstStatusBag = new List<VirtualTrackStatusBag>(reader.GetStatusByChildUser(iUserID, dtFrom, dtTo));

            if (lstStatusBag.Count > 0)
            {
                List<int> lstParentTrackInfoID = new List<int>();

                foreach (VirtualTrackStatusBag bag in lstStatusBag)
                {
                    // Loading through the cache also registers the parent track so that
                    // m_GetParentTrackInfoID can find it during replay.
                    TrackInfo ti = m_GetTrackInfo(bag.ParentTrackInfoID);
                    
                    VirtualTrackStatusWriter writer = new VirtualTrackStatusWriter();
                    writer.LoadByID(bag.ID);
                    // Stores the parent track's current DirtyCount in the status row as its
                    // CleanCount.
                    writer.CleanCount = ti.DirtyCount;
                    writer.Update();

                    VirtualTrackStatusWriter.Clear(bag.ParentTrackInfoID, bag.ChildUserID, bag.TrackCategoryID);

                    // Each parent track is listed once, even when several status rows point to it.
                    if (!lstParentTrackInfoID.Contains(bag.ParentTrackInfoID))
                    {
                        lstParentTrackInfoID.Add(bag.ParentTrackInfoID);
                    }
                }

                GateMessageReader gmReader = new GateMessageReader();
                List<GateMessage> lstGlobalMessages = new List<GateMessage>();
                
                foreach (int iParentTrackInfoID in lstParentTrackInfoID)
                {
                    // Reads every message of each parent track with no time bound (MinValue to
                    // MaxValue), not only messages inside dtFrom..dtTo.
                    lstGlobalMessages.AddRange(gmReader.GetGateMessageByTrackInfo(iParentTrackInfoID, DateTime.MinValue, DateTime.MaxValue, false));
                }

                if (lstGlobalMessages.Count > 0)
                {
                    

                    // Status rows fetched by the parent track IDs supply the evaluators to replay,
                    // one context per parent user and evaluator pair.
                    List<VirtualTrackStatusBag> lstUserProcessBags = new List<VirtualTrackStatusBag>(
                        reader.GetAllByParentTrackInfoID(lstParentTrackInfoID.ToArray())
                    );
                    
                    Dictionary<string, EventExpressionEvaluatorContext> dctEventExpressionEvaluator = new Dictionary<string, EventExpressionEvaluatorContext>();
                    EventExpressionEvaluatorReader evaluatorReader = new EventExpressionEvaluatorReader();

                    // Keeps the message field of the last evaluator that has a DriverIDExpression,
                    // so with several such evaluators the last one read wins. A value of 0 makes
                    // TrimDriverIDVariable return the list unchanged.
                    int driverIDMessageFieldID = 0;

                    foreach (VirtualTrackStatusBag processBag in lstUserProcessBags)
                    {
                        // Add requires each parent user and evaluator pair to appear only once
                        // among the rows. A repeated pair throws, and Process's catch then skips
                        // this user.
                        string key = processBag.ParentUserID + "_" + processBag.EventExpressionEvaluatorID;
                        EventExpressionEvaluator evaluator = evaluatorReader.GetById(processBag.EventExpressionEvaluatorID, true);

                        DriverIDExpression driverIDExpression = evaluator.Expressions.Find(
                            delegate(WelmeRel.Online.Event.EventExpression _exp)
                            {
                                return _exp is DriverIDExpression;
                            }) as DriverIDExpression;
                        
                        if (driverIDExpression != null)
                            driverIDMessageFieldID = driverIDExpression.MessageFieldID;

                        dctEventExpressionEvaluator.Add(key, new EventExpressionEvaluatorContext(processBag.ParentUserID, evaluator));
                    }

                    GateUser gUser = new GateUser();
                    gUser.LoadByID(iUserID);
                    // The child's "_driver" recorder is loaded or created once, and every segment
                    // of this run is written through it.
                    VirtualTrackRecorder recorder = m_CreateVirtualRecorder(gUser);

                    Dictionary<int, Dictionary<int, GateMessageRecord>> recordHolder = new Dictionary<int, Dictionary<int, GateMessageRecord>>();

                    // The two emulation passes rebuild the message list before sorting;
                    // recordHolder is the working state handed to the per-user pass.
                    lstGlobalMessages = new List<GateMessage>(GateMessageReader.EmulateFieldScripts(GateMessageReader.EmulateMessageRecordsByUser(lstGlobalMessages, recordHolder)));

                    // Sorting by track-point UTC merges messages from all parent tracks into one
                    // timeline, which the replay and the same-timestamp lookahead rely on.
                    // List.Sort is not stable, so messages with equal UTC may end up in any order.
                    lstGlobalMessages.Sort(
                        delegate(GateMessage a, GateMessage b)
                        {
                            return a.TrackPoint.UTC.CompareTo(b.TrackPoint.UTC);
                        });

                    // Runs after sorting because TrimDriverIDVariable decides what to keep by
                    // message order.
                    lstGlobalMessages = TrimDriverIDVariable(lstGlobalMessages, driverIDMessageFieldID);

                    TrackInfoProcessBag processInfoBag = default(TrackInfoProcessBag);
                    
                    // Holds the last stage seen for each parent user; it decides which New,
                    // Pending and Finished events are acted on.
                    Dictionary<int, EventStage> dctParentUserStatus = new Dictionary<int, EventStage>();
                    // A single map shared by every context created below, so parent links persist
                    // from message to message.
                    Dictionary<int, int> dctVirtualTrackParentChildMap = new Dictionary<int, int>();

                    // Chosen for the parent's odometer type at each new segment. It stays null
                    // until the first New, and until then Pending points use plain AddTrackPoint.
                    OdometerEvaluator odometerEvaluator = null;

                    // Index of gm in lstGlobalMessages for the lookahead; it must advance exactly
                    // once per outer iteration.
                    int iCounter = 0;
                    // Holds a Pending message whose successor has the same UTC but a different
                    // track. It is recorded when the next Pending arrives and dropped by a New or
                    // a Finished.
                    GateMessage nextGm = null;

                    foreach (GateMessage gm in lstGlobalMessages)
                    {
                        foreach (KeyValuePair<string, EventExpressionEvaluatorContext> pair in dctEventExpressionEvaluator)
                        {
                            // Messages with UserID 0 are offered to every parent's evaluator; any
                            // other message goes only to its own parent's evaluator.
                            if (pair.Value.ParentUserID == gm.UserID || gm.UserID == 0)
                            {
                                // 0 means no cached track of this parent covers the message time,
                                // so the message is skipped for this evaluator.
                                int iParentTrackInfoID = m_GetParentTrackInfoID(gm, pair.Value.ParentUserID);
                                
                                if (iParentTrackInfoID > 0)
                                {
                                    GateUser gUserParent = m_GetUser(pair.Value.ParentUserID);

                                    // The cached parent user is shared across messages, so its
                                    // TrackInfo is reloaded whenever the message falls in a
                                    // different parent track.
                                    if (gUserParent.LifeTrackRecorder.TrackInfo.ID != iParentTrackInfoID)
                                        gUserParent.LifeTrackRecorder.TrackInfo.LoadByID(iParentTrackInfoID);
                                    
                                    EventExpressionEvaluator evaluator = pair.Value.EventExpressionEvaluator;
                                    Application app = m_GetApplication(evaluator.ApplicationID);
                                    
                                    // A new context is built for each evaluation, but all of them
                                    // share dctVirtualTrackParentChildMap.
                                    VirtualPostProcessContext context = new VirtualPostProcessContext(app, gUserParent, gUser, dctVirtualTrackParentChildMap);
                                    List<GateEventWriter> lstGateEventWriter = evaluator.Evaluate(context, gm, null);

                                    foreach (GateEventWriter writer in lstGateEventWriter)
                                    {
                                        EventStage status = writer.Stage;

                                        // A New event for a parent with no open segment begins
                                        // a new segment. If another parent is still Pending, that
                                        // segment is closed first, because a driver can be on only
                                        // one vehicle at a time.
                                        if (status == EventStage.New && (!dctParentUserStatus.ContainsKey(gUserParent.ID) || dctParentUserStatus[gUserParent.ID] == EventStage.Finished))
                                        {
                                            // Example: parent A is Pending and parent B emits New.
                                            // A's segment is ended, A is marked Finished and its
                                            // evaluator is reset, then B's segment starts. Because
                                            // of the break after it, only the first Pending parent
                                            // found is closed.
                                            if (dctParentUserStatus.ContainsValue(EventStage.Pending))
                                            {
                                                // Close current parent
                                                processInfoBag = m_CreateTrackInfoProcessBag(recorder.TrackInfo);
                                                m_log.WriteEndProcessingEntry(processInfoBag);
                                                // End calls NewTrackInfo and forgets the last valid
                                                // point, so the next point starts a separate track
                                                // with no distance carried over.
                                                recorder.End();

                                                List<int> lstParentUserID = new List<int>(dctParentUserStatus.Keys);

                                                foreach (int iParentUserID in lstParentUserID)
                                                {
                                                    if (dctParentUserStatus[iParentUserID] == EventStage.Pending)
                                                    {
                                                        dctParentUserStatus[iParentUserID] = EventStage.Finished;

                                                        foreach (KeyValuePair<string, EventExpressionEvaluatorContext> pair2 in dctEventExpressionEvaluator)
                                                        {
                                                            if (pair2.Value.ParentUserID == iParentUserID)
                                                            {
                                                                // Reset goes to the first evaluator context found
                                                                // for that parent; the inner break stops the search
                                                                // after one.
                                                                pair2.Value.EventExpressionEvaluator.Reset();
                                                                break;
                                                            }
                                                        }
                                                        break;
                                                    }
                                                }
                                            }
                                            // Links the child to the new parent in the shared map
                                            // before the segment's first point is written.
                                            context.SetParentChild(gUser.ID, gUserParent.ID);
                                            m_CreateVirtualTrack(recorder, gm, iParentTrackInfoID, gUserParent.ID);
                                            processInfoBag = m_CreateTrackInfoProcessBag(recorder.TrackInfo);
                                            // Each segment gets a fresh odometer evaluator
                                            // matching the parent's odometer type.
                                            odometerEvaluator = OdometerEvaluatorFactory.GetOdometerEvaluator(gUserParent.OdometerType);
                                            m_log.WriteStartProcessingEntry(processInfoBag);
                                            nextGm = null;
                                        }
                                        else if (status == EventStage.Pending && (!dctParentUserStatus.ContainsKey(gUserParent.ID) || dctParentUserStatus[gUserParent.ID] != EventStage.Finished))
                                        {
                                            // The held message is recorded before the current one
                                            // so points stay in time order.
                                            if (nextGm != null)
                                            {
                                                TrackInfo tiOld = recorder.TrackInfo;

                                                if (odometerEvaluator != null)
                                                    odometerEvaluator.EvaluateNext(nextGm); 
                                                
                                                if (odometerEvaluator != null && odometerEvaluator.UseOdometer)
                                                {
                                                    // When the odometer is in use, the evaluator's
                                                    // Distance is passed and VirtualTrackRecorder adds
                                                    // it instead of a position-based distance.
                                                    recorder.AddTrackPoint(nextGm.TrackPoint, false, odometerEvaluator.Distance);
                                                }
                                                else
                                                {
                                                    recorder.AddTrackPoint(nextGm.TrackPoint);
                                                }

                                                // tiOld was captured before AddTrackPoint, so the
                                                // end entry is written for the track held before the
                                                // point was added. The current TrackInfo is then
                                                // stamped with the parent and logged as started.
                                                if (recorder.TrackInfo.ParentTrackInfoID == 0)
                                                {
                                                    processInfoBag = m_CreateTrackInfoProcessBag(tiOld);
                                                    m_log.WriteEndProcessingEntry(processInfoBag);
                                                    
                                                    recorder.TrackInfo.ParentTrackInfoID = iParentTrackInfoID;
                                                    recorder.TrackInfo.ParentOwnerID = gUserParent.ID;
                                                    recorder.Update();
                                                    processInfoBag = m_CreateTrackInfoProcessBag(recorder.TrackInfo);
                                                    m_log.WriteStartProcessingEntry(processInfoBag);
                                                }
                                            }
                                            nextGm = null;

                                            // Lookahead example: messages at 10:00 from tracks 4
                                            // and 9 sit next to each other. The first is held in
                                            // nextGm instead of recorded; when the second is
                                            // evaluated as Pending, the held one is recorded
                                            // first.
                                            if (iCounter + 1 < lstGlobalMessages.Count
                                                && lstGlobalMessages[iCounter + 1].TrackPoint.UTC == gm.TrackPoint.UTC
                                                && lstGlobalMessages[iCounter + 1].TrackInfoID != gm.TrackInfoID)
                                            {
                                                nextGm = gm;
                                            }
                                            else
                                            {
                                                TrackInfo tiOld = recorder.TrackInfo;

                                                if (odometerEvaluator != null)
                                                    odometerEvaluator.EvaluateNext(gm); 
                                                
                                                if (odometerEvaluator != null && odometerEvaluator.UseOdometer)
                                                {
                                                    recorder.AddTrackPoint(gm.TrackPoint, false, odometerEvaluator.Distance);
                                                }
                                                else
                                                {
                                                    recorder.AddTrackPoint(gm.TrackPoint);
                                                }

                                                if (recorder.TrackInfo.ParentTrackInfoID == 0)
                                                {
                                                    processInfoBag = m_CreateTrackInfoProcessBag(tiOld);
                                                    m_log.WriteEndProcessingEntry(processInfoBag);
                                                    
                                                    recorder.TrackInfo.ParentTrackInfoID = iParentTrackInfoID;
                                                    recorder.TrackInfo.ParentOwnerID = gUserParent.ID;
                                                    recorder.Update();
                                                    processInfoBag = m_CreateTrackInfoProcessBag(recorder.TrackInfo);
                                                    m_log.WriteStartProcessingEntry(processInfoBag);
                                                }
                                            }
                                        }
                                        else if (status == EventStage.Finished && (!dctParentUserStatus.ContainsKey(gUserParent.ID) || dctParentUserStatus[gUserParent.ID] != EventStage.Finished))
                                        {
                                            nextGm = null;
                                            processInfoBag = m_CreateTrackInfoProcessBag(recorder.TrackInfo);
                                            m_log.WriteEndProcessingEntry(processInfoBag);
                                            context.ClearParentChildInfo(gUser.ID);
                                            recorder.End();
                                        }

                                        // Stored for every writer, including stages that matched
                                        // none of the branches above.
                                        dctParentUserStatus[gUserParent.ID] = status;
                                    }
                                }
                            }
                        }
                        // Advanced once per message no matter how many evaluators ran, keeping it
                        // equal to gm's index.
                        iCounter++;
                    }

                    // Saves the recorder's current TrackInfo. The end entry is logged only when
                    // that TrackInfo has an ID.
                    recorder.Update();

                    if (recorder.TrackInfo.ID > 0)
                    {
                        processInfoBag = m_CreateTrackInfoProcessBag(recorder.TrackInfo);
                        m_log.WriteEndProcessingEntry(processInfoBag);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the messages in order and tracks, for each driver-ID value, which user currently
        /// holds it. When another user takes a value, the previous holder is excluded for that
        /// value, and its later records for the field are deleted. The exclusion lasts until that
        /// user claims a value nobody held or takes one over. Example: value D seen from users 1,
        /// 2, 1. D maps to 1, then to 2 with user 1 excluded, so the third message loses its
        /// record. Messages are changed in place and the same list is returned.
        /// </summary>
        private static List<GateMessage> TrimDriverIDVariable(List<GateMessage> lstMessages, int iDriverIDMessageFieldID)
        {
            if (iDriverIDMessageFieldID <= 0)
                return lstMessages;

            Dictionary<object, int> driverIDDataMap = new Dictionary<object, int>();
            Dictionary<object, List<int>> excludeUsers = new Dictionary<object, List<int>>();
            
            foreach (GateMessage gm in lstMessages)
            {
                GateMessageRecord gmr = gm.GetRecordByMessageField(iDriverIDMessageFieldID);

                if (gmr != null)
                {
                    object driverIDData = gmr.RecordData.Data;

                    if (!excludeUsers.ContainsKey(driverIDData))
                        excludeUsers[driverIDData] = new List<int>();

                    if (!driverIDDataMap.ContainsKey(driverIDData))
                    {
                        driverIDDataMap[driverIDData] = gm.UserID;

                        // A user that claims a new value is cleared from the exclusion lists of
                        // every value.
                        foreach (KeyValuePair<object, List<int>> pair in excludeUsers)
                        {
                            if (excludeUsers[pair.Key].Contains(gm.UserID))
                                excludeUsers[pair.Key].Remove(gm.UserID);
                        }
                    }
                    else if (driverIDDataMap[driverIDData] != gm.UserID && !excludeUsers[driverIDData].Contains(gm.UserID))
                    {
                        excludeUsers[driverIDData].Add(driverIDDataMap[driverIDData]);
                        driverIDDataMap[driverIDData] = gm.UserID;

                        foreach (KeyValuePair<object, List<int>> pair in excludeUsers)
                        {
                            if (excludeUsers[pair.Key].Contains(gm.UserID))
                                excludeUsers[pair.Key].Remove(gm.UserID);
                        }
                    }
                    if (excludeUsers[driverIDData].Contains(gm.UserID))
                        gm.DeleteRecord(iDriverIDMessageFieldID);
                }
            }

            return lstMessages;
        }

        /// <summary>
        /// A lazy per-instance cache; entries are never removed, so they persist across users for
        /// the processor's lifetime.
        /// </summary>
        private TrackInfo m_GetTrackInfo(int iTrackInfoID)
        {
            if (m_dctTrackInfoCache == null)
            {
                m_dctTrackInfoCache = new Dictionary<int, TrackInfo>();
            }

            if (!m_dctTrackInfoCache.ContainsKey(iTrackInfoID))
            {
                TrackInfo ti = new TrackInfo();
                ti.LoadByID(iTrackInfoID);
                m_dctTrackInfoCache.Add(ti.ID, ti);
            }
            return m_dctTrackInfoCache[iTrackInfoID];
        }

        /// <summary>
        /// Returned users are shared objects, so reloading a user's TrackInfo, as the replay loop
        /// does, affects every later use of that user.
        /// </summary>
        private GateUser m_GetUser(int iParentUserID)
        {
            if ( m_dctUserCache == null )
            {
                m_dctUserCache = new Dictionary<int, GateUser>(); 
            }

            if ( ! m_dctUserCache.ContainsKey(iParentUserID) )
            {
                GateUser gUser = new GateUser();
                gUser.LoadByID(iParentUserID);
                m_dctUserCache.Add(gUser.ID, gUser);
            }
            return m_dctUserCache[iParentUserID];
        }

        private Application m_GetApplication(int iApplicationID)
        {
            if ( m_dctApplicationCache == null )
            {
                m_dctApplicationCache = new Dictionary<int, Application>();
            }

            if ( ! m_dctApplicationCache.ContainsKey(iApplicationID) )
            {
                Application app = (Application)Privitix.DAO.BOItem.CreateBoItem("applications", "application_id", iApplicationID);
                m_dctApplicationCache.Add(app.ID, app);
            }

            return m_dctApplicationCache[iApplicationID];
        }

        /// <summary>
        /// Returns the first cached track whose owner is the message's user (or, for UserID 0, the
        /// given parent) and whose time range contains the message time. Dictionary order decides
        /// between overlapping tracks, and 0 means none matched.
        /// </summary>
        private int m_GetParentTrackInfoID(GateMessage gm, int iParentUserID)
        {
            int iParentTrackInfoID = 0;

            foreach (KeyValuePair<int, TrackInfo> pair in m_dctTrackInfoCache)
            {
                if ((gm.UserID == pair.Value.OwnerID || (gm.UserID == 0 && iParentUserID == pair.Value.OwnerID)) && (gm.TrackPoint.UTC >= pair.Value.MinTimeStamp) && (gm.TrackPoint.UTC <= pair.Value.MaxTimeStamp))
                {
                    iParentTrackInfoID = pair.Value.ID;
                    break;
                }
            }

            return iParentTrackInfoID;
        }

        /// <summary>
        /// Reuses the child's "_driver" recorder when one exists. If loading throws
        /// TrackRecorderNotFoundException, a new recorder is named, configured from the child's
        /// life recorder and saved.
        /// </summary>
        private VirtualTrackRecorder m_CreateVirtualRecorder(GateUser gUserChild)
        {
            VirtualTrackRecorder recorder = new VirtualTrackRecorder();

            try
            {
                recorder.LoadByOwnerAndCategory(gUserChild.ID, "_driver");
            }
            catch (TrackRecorderNotFoundException)
            {
                recorder.Name = string.Format("{0}, Virtual: {1}", gUserChild.Username, "_driver");
                recorder.OwnerID = gUserChild.ID;
                recorder.TrackCategoryID = "_driver";
                recorder.CopyFilter(gUserChild.LifeTrackRecorder);
                recorder.Update();
            }

            return recorder;
        }

        /// <summary>
        /// Opens a segment: the first point is added, then the TrackInfo is stamped with the parent
        /// track and parent user and saved.
        /// </summary>
        private void m_CreateVirtualTrack(VirtualTrackRecorder recorder, GateMessage gm, int iParentTrackInfoID, int iParentUserID)
        {
            recorder.AddTrackPoint(gm.TrackPoint);
            recorder.TrackInfo.ParentTrackInfoID = iParentTrackInfoID;
            recorder.TrackInfo.ParentOwnerID = iParentUserID;
            recorder.Update();
        }

        /// <summary>
        /// Builds the log snapshot. Only some fields come from ti; the remaining arguments are
        /// fixed at 0 or new Position().
        /// </summary>
        private TrackInfoProcessBag m_CreateTrackInfoProcessBag(TrackInfo ti)
        {
            TrackInfoBag bag = new TrackInfoBag(ti.ID, ti.OwnerID, ti.TrackCategoryID, ti.Name, ti.Description, ti.TotalDistance, 0, ti.BoundingBox, new Position(), new Position(), ti.DirtyCount);
            return new TrackInfoProcessBag(bag, m_iPostProcessorID, 0);
        }

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Pairs an evaluator with the parent user whose messages it is replayed against.
        /// </summary>
        private class EventExpressionEvaluatorContext
        {
            private int m_iParentUserID = 0;
            private EventExpressionEvaluator m_evaluator;

            public EventExpressionEvaluatorContext(int iParentUserID, EventExpressionEvaluator evaluator)
            {
                m_iParentUserID = iParentUserID;
                m_evaluator = evaluator;
            }

            public int ParentUserID
            {
                get { return m_iParentUserID; }
                set { m_iParentUserID = value; }
            }

            public EventExpressionEvaluator EventExpressionEvaluator
            {
                get { return m_evaluator; }
                set { m_evaluator = value; }
            }
        }
    }
}
