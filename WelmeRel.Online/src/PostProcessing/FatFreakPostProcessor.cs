/*
 * Post-processes one stored track. It reloads the track's gate messages and, if set up, recomputes
 * an accumulated odometer with a user field script. It then normalizes the track and recomputes
 * the total distance, the bounding box and the first and last valid positions. Fat points that
 * meet the minimum duration are written in one transaction together with the updated track info,
 * and a track-processed event follows. Field scripts and settings are cached per owner across
 * calls. Install and Upgrade both seed a site setting default before the base runs.
 */
using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using Privitix.Reflection;
using NLog;

namespace WelmeRel.Online.PostProcessing
{
    [LoadableAttribute(Description = "Post processing track data and filters fat-point and other track abnormalities.", Installable=true)]
    public class FatFreakPostProcessor : TrackPostProcessor
    {
        static NLog.Logger m_nlog = LogManager.GetCurrentClassLogger();
        public FatFreakPostProcessor()
        {

        }

        Message.FieldScriptEvaluator m_fieldScriptEvaluator = null;
        /// <summary>
        /// Created on first use and kept for the processor's lifetime; UseSharedEngine(false) is
        /// applied once, at creation.
        /// </summary>
        Message.FieldScriptEvaluator FieldScriptEvaluator
        {
            get
            {
                if (m_fieldScriptEvaluator == null)
                {
                    m_fieldScriptEvaluator = new Message.FieldScriptEvaluator();
                    m_fieldScriptEvaluator.UseSharedEngine(false);
                }
                return m_fieldScriptEvaluator;
            }
        }

        /// <summary>
        /// Removes what this processor stored for the track, keyed by this processor's ID.
        /// </summary>
        protected override void DeleteProcessedTrack(TrackInfoProcessBag tipBag)
        {
            DAO.FatFreakPostProcessorDAOSQL fatFreakPPDAO = WelmeRel.Online.DAO.GateDAOFactory.GetDAOFactory().GetFatFreakPostProcessorDAO();
            fatFreakPPDAO.DeleteProcessedTrack(tipBag, ID);
        }

        /// <summary>
        /// Owner whose scripts and settings are held in the two fields below; it is compared on
        /// each call so the same owner is not reloaded.
        /// </summary>
        private int m_iLastUser;
        private List<Privitix.Message.MessageFieldDictionaryScript> m_listFieldScripts;
        private TrackNormalizationSettings _settings;
        private void _loadUserSettings(int iUserID)
        {
            m_listFieldScripts = Message.FieldScriptEvaluator.GetFieldScriptsByUser(iUserID);
            _settings = TrackNormalizationSettings.GetSettings(iUserID);            
        }

        protected override PostProcessingResult ProcessTrack(TrackInfoProcessBag tipBag)
        {
            WelmeRel.Tracks.TrackInfoBag tripRead = tipBag.TrackInfoBag;

            // Only tracks in the _main or _buffered categories, compared case-insensitively, go
            // on; any other category returns null before anything is read or written.
            if (
                String.Compare(tripRead.TrackCategoryID, "_main", StringComparison.InvariantCultureIgnoreCase) != 0
                &&
                String.Compare(tripRead.TrackCategoryID, "_buffered", StringComparison.InvariantCultureIgnoreCase) != 0                
                )
            {
                return null; // Do not process.
            }

            if (m_iLastUser != tripRead.OwnerId)
            {
                _loadUserSettings(tripRead.OwnerId);
            }

            // cache this.
            m_iLastUser = tripRead.OwnerId;

            Message.GateMessageReader gmReader = new Message.GateMessageReader();

            // Chosen from the owner's odometer type; after normalization, its UseOdometer flag
            // decides how distance is summed below.
            OdometerEvaluator originalOdometerEvaluator = OdometerEvaluatorFactory.GetOdometerEvaluator(_settings.OdometerType);

            List<Message.GateMessage> list = gmReader.GetGateMessageByTrackInfo(tripRead.ID, DateTime.MinValue, DateTime.MaxValue, false).ToList();

            List<Privitix.Message.MessageFieldDictionaryScript> listScripts = new List<Privitix.Message.MessageFieldDictionaryScript>();
            // Only the first field script whose output field is named OdometerAcc is used, and
            // only when the owner's odometer type is OdometerAcc.
            if (_settings.OdometerType == Directory.OdometerType.OdometerAcc)
            {

                int iIndex = m_listFieldScripts.FindIndex(delegate(Privitix.Message.MessageFieldDictionaryScript s)
                {
                    return s.OutMessageField.Name == "OdometerAcc";
                });
                if (iIndex > -1)
                {
                    listScripts.Add(m_listFieldScripts[iIndex]);
                }
            }

            // If the user has enabled accumulated odometer calulcation, then run it now.
            if (listScripts.Count > 0)
            {
                // Messages go through EmulateMessageRecords with an empty record dictionary before
                // the script runs, and the script output replaces the list that gets normalized.
                list = FieldScriptEvaluator.Run(Message.GateMessageReader.EmulateMessageRecords(list, new Dictionary<int, Message.GateMessageRecord>()), listScripts).ToList();
            }
            ModTrack modTrack;
            // Besides the new message list, normalization fills modTrack, which supplies the
            // modified points, the fat-point buffer and the per-point odometer values used below.
            list = TracksNormalization.GetNormalizeTracks(_settings, list, originalOdometerEvaluator, tripRead.ID, out modTrack);


            double dTotalDistance = 0;
            // The box starts with zero coordinates but keeps the track's original time range.
            // The first valid point replaces the zero coordinates, so (0,0) is not taken in.
            Privitix.Geo.BoundingBox box = new Privitix.Geo.BoundingBox(
                0,
                0,
                0,
                0,
                0,
                0,
                0,
                0,
                tripRead.BoundingBox.MinTime,
                tripRead.BoundingBox.MaxTime
                );
            Privitix.Geo.Position prevValidPos = null;
            Privitix.Geo.Position firstValidPos = null;
            foreach (ModifiedTrackPoint tp in modTrack.GetTrack())
            {
                // Until a first valid position is recorded, a valid point rebuilds the box around
                // itself with the kept time range and then expands it. After that, every point,
                // valid or not, only expands the box.
                box = tp.Valid && tp.Position != null && Privitix.Geo.Position.IsNullOrEmpty(firstValidPos)
                    ? new Privitix.Geo.BoundingBox(tp.Position.Longitude, tp.Position.Longitude, tp.Position.Latitude, tp.Position.Latitude,
                        tp.Position.Altitude, tp.Position.Altitude, 0, 0, box.MinTime, box.MaxTime).Expand(tp)
                    : box.Expand(tp);
                // When odometer data was seen and the owner trusts it in fat points, each point's
                // odometer value is summed, invalid points included; otherwise only valid points
                // add distance.
                if (originalOdometerEvaluator.UseOdometer && _settings.TrustOdometerInFatPoint)
                {
                    dTotalDistance += modTrack.GetOdometerValue(tp);

                }
                else if (tp.Valid)
                {
                    double dDist = prevValidPos != null ? prevValidPos.Distance(tp.Position) : 0;
                    // With odometer data, the first valid point or a nonzero step takes the
                    // odometer value instead; a zero step, such as a repeated position, adds
                    // nothing.
                    if (originalOdometerEvaluator.UseOdometer && (dDist != 0 || prevValidPos == null))
                    {
                        dDist = modTrack.GetOdometerValue(tp);
                    }
                    dTotalDistance += dDist;
                }
                // After the loop, firstValidPos and prevValidPos hold the track's first and last
                // valid positions, which are passed into the updated bag.
                if (tp.Valid && Privitix.Geo.Position.IsNullOrEmpty(firstValidPos))
                {
                    firstValidPos = tp.Position;
                }
                if (tp.Valid)
                {
                    prevValidPos = tp.Position;
                }
            }            

            List<WelmeRel.Tracks.FatPoint> listFatPoints = new List<WelmeRel.Tracks.FatPoint>();

            WelmeRel.Tracks.TrackInfoBag bagUpdated;
            // The fat-point writes and the track info update are committed together; if anything
            // throws before Commit, the block is left without Commit being called.
            using (Privitix.DAO.AutoTransaction transaction = new Privitix.DAO.AutoTransaction())
            {
                WelmeRel.Tracks.FatPointWriter fatpoints = new WelmeRel.Tracks.FatPointWriter();
                foreach (WelmeRel.Tracks.FatPoint fp in modTrack.FPBuffer.FatPoints)
                {
                    // Fat points shorter than MinTimeSpan seconds are dropped; with 60, a
                    // 45-second stop is neither written nor returned.
                    if ((fp.EndTime - fp.StartTime).TotalSeconds >= _settings.MinTimeSpan)
                    {
                        fatpoints.Add(fp);
                        listFatPoints.Add(fp);
                    }
                }
                fatpoints.Update();

                // Since the real-time computed total distance is not reliable for caclcuated distance 
                // we recalculate total path distance here.
                bagUpdated = new WelmeRel.Tracks.TrackInfoBag(
                    tripRead.ID,
                    tripRead.OwnerId,
                    tripRead.TrackCategoryID,
                    tripRead.Name,
                    tripRead.Description,
                    dTotalDistance,
                    0,
                    box, /* This is the updated BoundingBox */
                    firstValidPos,
                    prevValidPos,
                    0
                    );
                TrackInfoModWriter fatWriter = new TrackInfoModWriter();
                fatWriter.Add(bagUpdated, ID);
                fatWriter.Update();
                transaction.Commit();
            }
            Privitix.ObjectEvent.ObjectEventManager oevManager = new Privitix.ObjectEvent.ObjectEventManager();
            // Signalled only after the commit, and it carries the updated bag to this owner's
            // track event listeners.
            oevManager.Signal(new WelmeRel.Tracks.UserTrackEventPublisher(bagUpdated.OwnerId), WelmeRel.Tracks.UserTrackEventPublisher.TRACK_PROCESSED, bagUpdated);

            // Returns the normalized messages, the kept fat points and the updated bag.
            return new PostProcessingResult(list, listFatPoints, bagUpdated);
        }

        #region ILoadable Members

        public override string Name
        {
            get { return "FatFreak"; }
        }

        public override void Upgrade(LoadableType typeInfo)
        {
            _InstallDefaultSettings();
            base.Upgrade(typeInfo);
        }

        public override void Install(LoadableType typeInfo)
        {
            _InstallDefaultSettings();
            base.Install(typeInfo);
        }

        /// <summary>
        /// Sets FatPointMinTrip to 250 only when it is absent, so an existing value survives
        /// reinstall or upgrade; Update runs in either case.
        /// </summary>
        private void _InstallDefaultSettings()
        {
            Privitix.Directory.SiteSettings siteSettings = new Privitix.Directory.SiteSettings();
            siteSettings.LoadByNamespace(Privitix.Directory.Settings.WelmeRelServerNamespace);
            if (siteSettings.GetValue("FatPointMinTrip") == null)
            {
                siteSettings.SetValue("FatPointMinTrip", 250d);
            }
            siteSettings.Update();
        }

        public override string Description
        {
            get
            {
                return "Post processing track data and filters fat-point and other track abnormalities.";
            }
        }

        #endregion
    }
}
