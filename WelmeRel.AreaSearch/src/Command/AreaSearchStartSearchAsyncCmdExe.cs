/*
 * Runs an area search as an outgoing system command. DoProcessSentence reads the QueryId
 * parameter, and Commit later uses it. Commit loads the query and checks privileges. It then
 * gathers the user ids of the view or application and selects track infos whose bounding box may
 * meet the query box. For each of those tracks, it scans the messages into time intervals spent
 * inside the box. When the query names an event rule, those intervals are also intersected with
 * the rule's active intervals, and they are always clipped to the query period. Commit writes
 * results and progress as it goes and marks the query done even on failure.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using WelmeRel.Online;
using WelmeRel.Client;
using WelmeRel.Online.Command;

using Privitix.Nmea;
using Privitix.Reflection;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Message;

using NLog;

using WelmeRel.AreaSearch.DAO;
using WelmeRel.AreaSearch.Security;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Directory;
using View = WelmeRel.Online.Directory.View;
using WelmeRel.Online.Directory.DAO;
using WelmeRel.Online.Configuration;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Tracks;
using WelmeRel.Online.Message;
using WelmeRel.Online.Event;
using Privitix;
using Privitix.DAO;
using Privitix.Localization;

namespace WelmeRel.AreaSearch.Command
{
    /// <summary>
    /// Long lasting search, shouldn't be aborted neither by internal thread abort nor
    /// by using the transaction manager.  This search could also be done using a 
    /// background thread, but since this lasst a number of seconds a dedicated thread in the 
    /// outqueue thread should be fine (the drawback being that other queued cmds have to hang
    /// around this cmd but that would have been the case also when using a background thread but then
    /// in the background instead).
    /// </summary>
    [Loadable(
        Installable = true,
        Description = "_AreaSearchStartSearchAsync"
        )]
    public class AreaSearchStartSearchAsyncCmdExe : OutgoingSystemCmd
    {
        /// <summary>
        /// Created in Commit and then used by m_coarseSearch and m_getSubTracks, so it stays null
        /// until Commit reaches its try block.
        /// </summary>
        private FatFreakReader m_ffReader;
        /// <summary>
        /// Evaluator for the query's event rule. Null means no rule filtering, and m_getSubTracks
        /// tests it to choose between its two reading modes.
        /// </summary>
        private EventExpressionEvaluator m_eee;
        /// <summary>
        /// Rule context built from the session's application and user, and passed to every rule
        /// evaluation.
        /// </summary>
        private ApplicationRuleContext m_appRuleContext;
        /// <exclude/>
        private int m_iQueryId = -1;

        /// <exclude/>
        public AreaSearchStartSearchAsyncCmdExe()
        {   
        }

        /// <exclude/>
        public override bool RequiresAck
        {
            get {return false;}
        }

        /// <exclude/>
        public override QueueExecuteMode QueueExecuteMode
        {
            get { return QueueExecuteMode.ForceAsync; }
        }


        /// <exclude/>
        public override string Name
        {
            get
            {
                return "_AreaSearchStartSearchAsync";
            }
        }

        /// <exclude/>
        public override String Namespace
        {
            get
            {
				return "WelmeRel";
            }
        }

        /// <exclude/>
        public override void Begin()
        {
        }

        /// <exclude/>
        protected override void DoProcessSentence(Sentence sentence)
        {
            // Only FRVAL sentences are inspected, and FRVAL names other than QueryId are ignored.
            // If QueryId never arrives, m_iQueryId stays -1 and Commit looks up query -1.
            if (FRVAL.IsFRVAL(sentence))
            {
                FRVAL frVal = new FRVAL(sentence);

                try
                {
                    if (frVal.IsName("QueryId"))
                    {
                        // int.Parse throws on a non-numeric or out-of-range value. That exception
                        // is caught below and rethrown as an ArgumentException that carries the
                        // parameter name.
                        m_iQueryId = int.Parse(frVal.Value);
                    }
                }
                catch (Exception ex)
                {
                    throw new ArgumentException("AreaSearchStartSearchAsync: Error parsing parameter", frVal.Name, ex);
                }
            }
        }

        /// <exclude/>
        public override void Rollback()
        {
        }

        /// <summary>
        /// Requires exactly one view for the id. Zero or several matches throw, and when called
        /// from Commit the message ends up as the query's error message.
        /// </summary>
        private static View m_getView(int iViewId)
        {
            ViewReaderDAOSQL reader = GateDAOFactory.GetDAOFactory().GetViewReaderDAO();
            List<View> result = new List<View>(reader.GetByID(new int[] { iViewId }));
            if (result.Count==0)
                throw new ArgumentException("No such view");
            if (result.Count > 1)
                throw new ArgumentException("More than one view");
            return result[0];
        }

        private static void m_cleanup(int iAppId, int iUserId, int iViewId, int iQueryId)
        {
            AreaSearchWriterDAO writer = AreaSearchDAOFactory.GetDAOFactory().GetAreaSearchWriterDAO();
           
            // remove old queries that were aborted
            writer.DeleteOldQueries(iAppId, iUserId, iViewId, iQueryId);            

            // remove old queries that have been deleted
            writer.DeleteResultsFromUnknownQueries();
        }

        /// <summary>
        /// Intersects two intervals by taking the later start and the earlier end. For example,
        /// 10:00–10:30 and 10:20–11:00 give 10:20–10:30. Intervals that only touch, such as one
        /// ending at 10:20 and another starting at 10:20, give null.
        /// </summary>
        private static SubTrack m_getOverlap(SubTrack stA, SubTrack stB)
        {
            DateTime dtmStart = stA.StartTime > stB.StartTime ? stA.StartTime : stB.StartTime;
            DateTime dtmEnd = stA.EndTime < stB.EndTime ? stA.EndTime : stB.EndTime;

            if (dtmStart < dtmEnd)
                return new SubTrack(dtmStart, dtmEnd);
            else
                return null;
        }

        /// <summary>
        /// Lazily intersects two interval sequences in a merge-style walk that advances one side
        /// per step. This relies on each sequence being in time order and free of self-overlap. If
        /// either sequence is empty, nothing is yielded.
        /// </summary>
        private static IEnumerable<SubTrack> m_getOverlap(IEnumerable<SubTrack> stsA, IEnumerable<SubTrack> stsB)
        {
            IEnumerator<SubTrack> subTracksA = stsA.GetEnumerator();
            IEnumerator<SubTrack> subTracksB = stsB.GetEnumerator();

            if (subTracksA.MoveNext() && subTracksB.MoveNext())
            {
                do
                {
                    SubTrack stOverlap = m_getOverlap(subTracksA.Current, subTracksB.Current);

                    if (stOverlap!=null)
                    {
                        yield return stOverlap;
                    }

                    // move to next
                    if (subTracksA.Current.EndTime < subTracksB.Current.EndTime)
                    {
                        if (!subTracksA.MoveNext())
                            break;
                    }
                    else
                    {
                        if (!subTracksB.MoveNext())
                            break;
                    }

                } while (true);
            }
        }

        /// <summary>
        /// Loads the rule by id and builds the context for the session user. If no user bag is
        /// returned, the user stays null; if several are returned, the last one wins.
        /// </summary>
        private void m_initEventRuleProcessing(int iEventRuleId)
        {
            GateUserReader guReader = new GateUserReader();
            EventExpressionEvaluatorReader eeeReader = new EventExpressionEvaluatorReader();

            m_eee = eeeReader.GetById(iEventRuleId);

            GateUser user = null;

            foreach(GateUserBag bag in guReader.GetUsersByIDs(
                new int[]{Session.CurrentSession.UserID}, 0,-1))
            {
                user = new GateUser(bag);
            }

            m_appRuleContext = new ApplicationRuleContext(Session.CurrentSession.Application,user,null,false);                
        }

        /// <summary>
        /// A time interval. EndTime is settable so an interval can stay open while records are
        /// scanned and be closed later.
        /// </summary>
        private class SubTrack
        {
            /// <exclude/>
            public SubTrack()
            {
            }

            /// <exclude/>
            public SubTrack(DateTime startTime, DateTime endTime)
            {
                m_startTime = startTime;
                m_endTime = endTime;
            }
            DateTime m_startTime;

            /// <exclude/>
            public DateTime StartTime
            {
                get { return m_startTime; }
                set { m_startTime = value; }
            }
            DateTime m_endTime;

            /// <exclude/>
            public DateTime EndTime
            {
                get { return m_endTime; }
                set { m_endTime = value; }
            }
        }

        /// <summary>
        /// Builds two interval lists from one track's messages: time inside the query box and time
        /// the rule is active. It then returns their intersection clipped to the query period,
        /// which assumes the reader yields records in time order.
        /// </summary>
        private IEnumerable<SubTrack> m_getSubTracks(int iTrackInfoId, AreaSearchQuery query)
        {
            List<SubTrack> allMatchingSubTracks = new List<SubTrack>();
            List<SubTrack> allMatchingRuleSubTracks = new List<SubTrack>();

            SubTrack currentSubTrack = null;
            SubTrack currentRuleSubTrack = null;

            bool bHasRule = m_eee!=null;

            EventStage eventStage = EventStage.Unknown;

            IEnumerable<GateMessage> recs;
            
            if (bHasRule)
            {
                // With a rule, reading starts at DateTime.MinValue so the rule's state builds up
                // from earlier messages. Box intervals that begin before the query start are
                // trimmed by the final clip against the query period.
                recs = m_ffReader.GetGateMessageByTrackInfo(iTrackInfoId,
                    0, -1, DateTime.MinValue, query.EndTime, false, null);
                recs = GateMessageReader.EmulateMessageRecords(recs, new Dictionary<int, GateMessageRecord>());
            }
            else
            {
                recs = m_ffReader.GetGateMessageByTrackInfo(iTrackInfoId,
                    0, -1, query.StartTime, query.EndTime, false, null);
            }

            // Only matters when no record is read, and in that case no interval is open, so this
            // value is never stored.
            DateTime dtm = DateTime.Now;

            foreach (GateMessage rec in recs)
            {
                // All four bounds are inclusive. Latitude is compared to South/North and longitude
                // to West/East.
                bool bInside = query.South <= rec.TrackPoint.Position.Latitude && rec.TrackPoint.Position.Latitude <= query.North 
                    && query.West <= rec.TrackPoint.Position.Longitude && rec.TrackPoint.Position.Longitude <= query.East;

                dtm = rec.TrackPoint.UTC;

                // An interval opens at the first inside fix and closes at the time of the first
                // outside fix. For example, fixes at 10:00 inside, 10:05 inside and 10:10 outside
                // give 10:00–10:10.
                if (bInside && currentSubTrack == null)
                {
                    currentSubTrack = new SubTrack(dtm,dtm);
                }
                else if (!bInside && currentSubTrack!=null)
                {
                    currentSubTrack.EndTime = dtm;
                    allMatchingSubTracks.Add(currentSubTrack);
                    currentSubTrack = null;
                }

                if (bHasRule)
                {
                    List<GateEventWriter> rul = m_eee.Evaluate(m_appRuleContext, rec, null);

                    foreach (GateEventWriter rlr in rul)
                    {
                        // eventStage holds the last stage seen across all records, so a repeated
                        // New does not restart the open interval and a repeated Finished does not
                        // close one twice.
                        if (rlr.Stage == EventStage.New && eventStage != EventStage.New)
                        {
                            currentRuleSubTrack = new SubTrack(dtm,dtm);
                        }
                        else if (rlr.Stage == EventStage.Finished && eventStage != EventStage.Finished)
                        {
                            // A Finished with no open interval means the rule was already active
                            // before scanning reached it, so the interval is backdated to
                            // query.StartTime.
                            if (currentRuleSubTrack == null)
                            {
                                // a positive rule was already running when we started searching
                                currentRuleSubTrack = new SubTrack(query.StartTime,dtm);
                            }

                            currentRuleSubTrack.EndTime = dtm;
                            allMatchingRuleSubTracks.Add(currentRuleSubTrack);

                            currentRuleSubTrack = null;
                        }

                        eventStage = rlr.Stage;
                    }
                }
            }

            // Intervals still open after the last record are closed at that record's time.
            if (currentSubTrack != null)
            {
                currentSubTrack.EndTime = dtm;
                allMatchingSubTracks.Add(currentSubTrack);
            }

            if (currentRuleSubTrack != null)
            {
                currentRuleSubTrack.EndTime = dtm;
                allMatchingRuleSubTracks.Add(currentRuleSubTrack);
            }

            SubTrack allSubTrack  = new SubTrack(query.StartTime, query.EndTime);

            if (bHasRule)
            {
                // Box intervals intersected with rule intervals, then clipped to the query period
                // by overlapping with the single interval allSubTrack.
                IEnumerable<SubTrack> overlap = m_getOverlap(allMatchingSubTracks, allMatchingRuleSubTracks);

                return m_getOverlap(overlap, new SubTrack[] { allSubTrack });                
            }
            else
            {
                return m_getOverlap(allMatchingSubTracks, new SubTrack[] { allSubTrack });
            }
        }

        /// <summary>
        /// Pairs a coarsely matched track info id with its owner. Commit reads only TrackInfoId.
        /// </summary>
        private class CoarseMatch
        {
            int m_iUserId;

            /// <exclude/>
            public int UserId
            {
                get { return m_iUserId; }
                set { m_iUserId = value; }
            }
            int m_iTrackInfoId;

            /// <exclude/>
            public int TrackInfoId
            {
                get { return m_iTrackInfoId; }
                set { m_iTrackInfoId = value; }
            }
        };

        private IEnumerable<CoarseMatch> m_coarseSearch(AreaSearchQuery query, IEnumerable<int> userIds)
        {
            
            foreach (TrackInfoBag tib in
                m_ffReader.GetTrackInfoByUser(userIds, query.StartTime, query.EndTime))
            {
                BoundingBox bb = tib.BoundingBox;

                // Bounding-box prefilter, with Y compared to latitude and X to longitude. The
                // comparisons are strict, so a track box that only touches the query edge is
                // skipped here, even though the fine check in m_getSubTracks is inclusive.
                bool bMightIntersect = bb.MaxY > query.South && bb.MinY < query.North 
                    && bb.MaxX > query.West && bb.MinX < query.East;

                if (bMightIntersect)
                {
                    CoarseMatch match = new CoarseMatch();
                    match.TrackInfoId = tib.ID;
                    match.UserId = tib.OwnerId;
                    yield return match;
                }
            }
        }

        /// <summary>
        /// Joins the messages of the whole inner-exception chain with "; ". For example, "A" with
        /// inner "B" gives "A; B". If any exception in the chain is a ThreadAbortException,
        /// AreaSearchDAO.AbortedErrMsg is returned instead.
        /// </summary>
        private static string m_getExceptionErrMsg(Exception ex)
        {
            bool bIsAbort = false;
            string str = ex.Message;

            while (ex != null)
            {    
                bIsAbort |= ex as System.Threading.ThreadAbortException != null;
                ex = ex.InnerException;

                if (ex != null)
                {
                    str += "; " + ex.Message;
                }
            }

            if (bIsAbort)
                return AreaSearchDAO.AbortedErrMsg;
            else
                return str;
        }

        /// <exclude/>
        public override void Commit()
        {
            AreaSearchDAO reader = AreaSearchDAOFactory.GetDAOFactory().GetAreaSearchDAO();

            AreaSearchQuery query = reader.GetQuery(m_iQueryId);

            // A ViewId of 0 searches all users of the session's application instead of one view's
            // users.
            bool bGlobal = query.ViewId == 0;

            // check that current user has privileges to do area search function and that the current session
            // has a valid user (which is also the owner of the query)
            AreaSearchAuthorize.CheckAreaSearchPrivilege();

            AreaSearchAuthorize.CheckUserId(query.UserId);

            AreaSearchAuthorize.CheckViewPrivilege(query.ViewId);

            AreaSearchWriterDAO writer = AreaSearchDAOFactory.GetDAOFactory().GetAreaSearchWriterDAO();


            // Stores this queued command's device id and queue item id on the query before the
            // long search starts. AreaSearchCanceller reads a device and command pair back per
            // query to build its abort.
            writer.SetQueryDeviceAndCmd(m_iQueryId, OutgoingDevice.ID, CmdQueueItemBag.ID);

            try
            {
                // The reader is made here, not in the constructor: the executor is also built by the
                // loadable scan, before the fat point post processor the reader needs is installed.
                m_ffReader = new FatFreakReader();

                // 0. find all tracks that are inside the given query.QueryPeriod

                // 0'. check that the tracks belong to users within the given view bag (which is also the owner of the query)

                m_cleanup(query.AppId, query.UserId, query.ViewId, m_iQueryId);                                

                GateUserReader userReader = new GateUserReader();
                IEnumerable<GateUserBag> users = null;

                if (bGlobal)
                {
                    users = userReader.GetGateUserByApplication(Session.CurrentSession.ApplicationID);
                }
                else
                {
                    View viewCopy = m_getView(query.ViewId);
                    users = userReader.GetUsersByView(viewCopy);
                }

                List<int> userIds = new List<int>();

                foreach (GateUserBag user in users)
                {
                    userIds.Add(user.Id);
                }

                // A negative EventRuleId disables rule filtering. m_eee is reset explicitly so
                // that state from an earlier run is not reused.
                if (query.EventRuleId >= 0)
                {
                    m_initEventRuleProcessing(query.EventRuleId);
                }
                else
                {
                    m_eee = null;
                }

                // Materialized so that Count is known for the progress percentage.
                List<CoarseMatch> coarseMatches =
                    new List<CoarseMatch>(m_coarseSearch(query, userIds));

                int iIterCount = 0;

                foreach (CoarseMatch coarseMatch in coarseMatches)
                {
                    iIterCount++;

                    foreach (SubTrack subTrack in m_getSubTracks(coarseMatch.TrackInfoId, query))
                    {
                        writer.AddSearchResult(m_iQueryId, coarseMatch.TrackInfoId, subTrack.StartTime,
                            subTrack.EndTime);
                    }

                    // Integer percentage. With 3 matches, progress goes 33, 66, 100. With no
                    // coarse matches the loop never runs, so there is no division by zero.
                    writer.SetQueryProgress(m_iQueryId, 100 * iIterCount / coarseMatches.Count);
                }
            }
            catch (Exception ex)
            {                
                // Results already written by AddSearchResult are kept, and the error text is
                // stored next to them.
                writer.SetQueryErrorMessage(m_iQueryId, m_getExceptionErrMsg(ex));
            }
            finally
            {                
                // Set in finally so the query is reported finished whether or not the search
                // failed.
                writer.SetQueryDone(m_iQueryId, true);
            }

            // Called only after the query has been marked done.
            base.Commit();
        }
          
    }
}
