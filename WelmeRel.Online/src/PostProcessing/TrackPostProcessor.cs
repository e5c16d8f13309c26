/*
 * Runs one post-processing pass over tracks chosen by user and time range or by track IDs, leaving
 * the per-track work to subclasses through DeleteProcessedTrack and ProcessTrack. A caller picks
 * the tracks with one SetParameters overload, then calls Process. For each unprocessed track,
 * Process takes a per-track lock, checks the log, writes a start entry, deletes earlier output,
 * processes, and writes an end entry. Single-track failures are logged, and Process throws at the
 * end if any occurred. User-based runs then pass the users and range to VirtualTrackPostProcessor.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.PostProcessing.DAO;
using Privitix.DAO;
using Privitix.Profiling;
using Privitix.Threading;
using WelmeRel.Online.DAO;
using WelmeRel.Online.PostProcessing;
using WelmeRel.Online.VirtualTrack;

namespace WelmeRel.Online.PostProcessing
{
    public abstract class TrackPostProcessor : GatePostProcessor
    {
        int[] m_iArrTrackInfoId = null;
        int m_iUserId = 0;
        int[] m_iArrUserId = null;
        DateTime m_dtFrom = DateTime.MinValue;
        DateTime m_dtTo = DateTime.MaxValue;



        protected TrackPostProcessor()
        {
        }



        #region Abstract methods

        protected abstract void DeleteProcessedTrack(TrackInfoProcessBag tipBag);
        protected abstract PostProcessingResult ProcessTrack(TrackInfoProcessBag trackInfo);

        #endregion



        #region Parameter setters
        
        /// <summary>
        /// Each overload clears the others' settings first, so only the last call's selection is
        /// active.
        /// </summary>
        public void SetParameters(int iUserId, DateTime dtFrom, DateTime dtTo)
        {
            m_ClearParameters();
            m_iUserId = iUserId;
            m_dtFrom = dtFrom;
            m_dtTo = dtTo;
        }
         
        

        public void SetParameters(IEnumerable<int> iArrUserUd, DateTime utcFrom, DateTime utcTo)
        {
            m_ClearParameters();
            //ToList
            m_iArrUserId = new List<int>(iArrUserUd).ToArray();
            m_dtFrom = utcFrom;
            m_dtTo = utcTo;
        }



        /// <summary>
        /// Same as the collection overload with a single ID.
        /// </summary>
        public void SetParameters(int iTrackInfoId)
        {
            SetParameters(new int[] {iTrackInfoId});
        }



        public void SetParameters(IEnumerable<int> iArrTrackInfoId)
        {
            m_ClearParameters();
            //ToList
            m_iArrTrackInfoId = new List<int>(iArrTrackInfoId).ToArray();
        }



        private void m_ClearParameters()
        {
            m_iUserId = 0;
            m_iArrTrackInfoId = null;
            m_iArrUserId = null;
            m_dtFrom = DateTime.MinValue;
            m_dtTo = DateTime.MaxValue;
        }

        #endregion



        #region Process

        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Shared by all instances: one lock object per track ID, so concurrent Process calls in
        /// this process handle a given track one at a time. Entries are never removed.
        /// </summary>
        private static System.Collections.Hashtable m_htTrackInfoLocks = new System.Collections.Hashtable();
        public override Dictionary<int, PostProcessingResult> Process()
        {
            // The ID keys both the unprocessed-track query and the processing log, so a processor
            // without a positive ID cannot run.
            if (ID <= 0)
                throw new InvalidOperationException("You must use 'GatePostProcessorFactory' to create post processing objects");

            TrackPostProcessorLogReader postReader = new TrackPostProcessorLogReader();
            IEnumerable<TrackInfoProcessBag> trackInfoProcessBags = null;

            Dictionary<int, PostProcessingResult> dictId2Result = new Dictionary<int, PostProcessingResult>();
            List<int> lstUserIds = new List<int>();

            // Selection order: a non-zero single user ID wins, then track IDs, then a user list;
            // user ID 0 means unset. Only user-based runs fill lstUserIds.
            if (m_iUserId != 0)
            {
                trackInfoProcessBags = postReader.GetUnprocessedTrackInfoByUserID(m_iUserId, m_dtFrom, m_dtTo, ID);
                lstUserIds.Add(m_iUserId);
            }
            else if (m_iArrTrackInfoId != null)
            {
                trackInfoProcessBags = postReader.GetUnprocessedTrackInfoByID(m_iArrTrackInfoId, ID);
            }
            else if (m_iArrUserId != null)
            {
                trackInfoProcessBags = postReader.GetUnprocessedTrackInfoByUserID(m_iArrUserId, m_dtFrom, m_dtTo, ID);
                lstUserIds.AddRange(m_iArrUserId);
            }
            else
                throw new InvalidOperationException("Parameters are not set. Use SetParameters() method first.");


            // Copied into a list so the query results are enumerated once and the total is known
            // for the failure check.
            List<TrackInfoProcessBag> trackInfoProcBags= new List<TrackInfoProcessBag>(trackInfoProcessBags);

            int iCountProcessed = 0;
            foreach (TrackInfoProcessBag tipBag in trackInfoProcBags)
            {
                // Read without the lock first. On a miss the lookup repeats under the table lock,
                // so only one lock object is created per track ID.
                object trackInfoLock = m_htTrackInfoLocks[tipBag.TrackInfoBag.ID];
                if (trackInfoLock == null)
                {
                    using (TimedLock.Lock(m_htTrackInfoLocks))
                    {
                        trackInfoLock = m_htTrackInfoLocks[tipBag.TrackInfoBag.ID];
                        if (trackInfoLock == null)
                        {
                            trackInfoLock = new object();
                            m_htTrackInfoLocks[tipBag.TrackInfoBag.ID] = trackInfoLock;
                        }
                    }
                }
                try
                {
                    string sLockName = "TrackProc" + tipBag.TrackInfoBag.ID;
                    TrackPostProcessorLog tppLog = TrackPostProcessorLog.GetTrackPostProcessorLog(this.ID);
                    try
                    {
                        using (TimedLock lck = TimedLock.Lock(trackInfoLock, sLockName))
                        {
                            // Checked under the track lock, so a track finished by another run in
                            // the meantime is skipped but still counted as handled.
                            bool bIsTrackInfoProcessed = tppLog.IsTrackInfoProcessed(tipBag);
                            if (!bIsTrackInfoProcessed)
                            {
                                tppLog.WriteStartProcessingEntry(tipBag);
                                
                                m_nlog.Info("Deleting (any) old data {0}", tipBag);
                                // Any earlier output for the track is removed before ProcessTrack
                                // writes new output.
                                DeleteProcessedTrack(tipBag);
                                    
                                m_nlog.Info("Start processing {0}", tipBag);
                                PostProcessingResult ppr = ProcessTrack(tipBag);
                                if (ppr != null)
                                {
                                    // Results are keyed by the result's own ID; a later result
                                    // with the same ID replaces the earlier one.
                                    dictId2Result[ppr.ID] = ppr;
                                }

                                tppLog.WriteEndProcessingEntry(tipBag);
                                m_nlog.Info("Finished processing {0}", tipBag);
                            }
                            // Reached only when nothing was thrown, so failed tracks are missing
                            // from this count.
                            iCountProcessed++;
                        }
                    }
                    catch (Exception expProcTrackInfo)
                    {
                        // The failure leaves a start entry with no end entry and is logged, then
                        // the loop goes on with the next track.
                        string sErrProcMsg = string.Format("Error processing track_info_id {0}", tipBag.TrackInfoBag.ID);
                        ProfilerManager.ProfileError(sErrProcMsg);
                        m_nlog.ErrorException(sErrProcMsg, expProcTrackInfo);
                    }
                }
                catch (Exception e)
                {
                    // Only exceptions from building the lock name or fetching the log object reach
                    // here, since the inner catch takes everything thrown inside.
                    m_nlog.ErrorException(string.Format("Error updating track_post_processing_log for track_info_id {0}", tipBag.TrackInfoBag.ID), e);
                }
            }

            // If any track failed, this exception discards the collected results and skips the
            // virtual track step.
            if (iCountProcessed != trackInfoProcBags.Count)
                throw new Exception(string.Format("Track processing failed for {0} out of {1} tracks", trackInfoProcBags.Count - iCountProcessed, trackInfoProcBags.Count));

            if (lstUserIds.Count > 0)
            {
                // Runs only for user-based selections after every track was handled, using the
                // same time range.
                VirtualTrackPostProcessor vpp = new VirtualTrackPostProcessor(ID);
                vpp.Process(lstUserIds, m_dtFrom, m_dtTo);
            }

            return dictId2Result;
        }

        #endregion
    }
}
