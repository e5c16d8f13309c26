/*
 * Cleans a device track of GPS noise and finds its stops, called fat points. Each message's
 * TrackPoint and odometer distance are loaded into a ModTrack. A fixed sequence of filters then
 * walks ModTrack.GetTrack() and records invalidated, deleted or moved points through
 * AddModification. Stops are found either from movement (GpsMovement) or from a boolean message
 * field; they are kept in ModTrack.FPBuffer, and the points inside them are moved onto the stop
 * position. The modified points are then paired with the input messages by track point ID,
 * building new GateMessages, and the ModTrack is handed back through the out parameter.
 */
using System;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Functional.Linq;
using Privitix.Geo;
using Privitix.Message;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing
{
    /// <summary>
    /// Summary description for TracksNormalization.
    /// </summary>
    internal class TracksNormalization
    {
        #region fields

        /// <summary>
        /// A field collection with all neccesary fields for TracksNormalization
        /// </summary>
        private readonly TrackNormalizationSettings _settings;

        /// <summary>
        /// List to store collection of original GateMessages.
        /// </summary>
        private readonly List<GateMessage> _lstGateMessages;

        /// <summary>
        /// OdometerEvaluator object to evaluate distance.
        /// </summary>
        private readonly OdometerEvaluator _odometer;

        /// <summary>
        /// ModTrack object maintain a collection of original TrackPoints with various modification.
        /// </summary>
        private readonly ModTrack _modTrack;

        /// <summary>
        /// Created on first use by the FieldScriptEvaluator property; only Script trip definitions
        /// reach it.
        /// </summary>
        private FieldScriptEvaluator m_fieldScriptEvaluator = null;
        #endregion

        #region Helper function

        /// <summary>
        /// Same as the overload below, but the ModTrack that holds the fat points is dropped.
        /// </summary>
        public static List<GateMessage> GetNormalizeTracks(TrackNormalizationSettings settings, List<GateMessage> lstGateMessages, OdometerEvaluator odometer, int iOriginalTrackInfoID)
        {
            ModTrack outTrack;
            return GetNormalizeTracks(settings, lstGateMessages, odometer, iOriginalTrackInfoID, out outTrack);
        }

        /// <summary>
        /// Helper function to retrieve normalized TrackPoints as a List
        /// </summary>
        /// <returns></returns>
        public static List<GateMessage> GetNormalizeTracks(TrackNormalizationSettings settings, List<GateMessage> lstGateMessages, OdometerEvaluator odometer, int iOriginalTrackInfoID, out ModTrack modTrack)
        {
            // Each instance builds its own ModTrack, so one instance serves one normalization run.
            TracksNormalization tn = new TracksNormalization(settings, lstGateMessages, odometer, iOriginalTrackInfoID);
            return tn.Normalize(out modTrack);
        }

        /// <summary>
        /// Get normalized TrackPoints
        /// </summary>
        /// <param name="modTrack"></param>
        /// <returns></returns>
        public List<GateMessage> Normalize(out ModTrack modTrack)
        {
            // Has to run first: it is the step that loads the original points into the ModTrack
            // that all later filters read.
            m_prefilter();

            m_scorpionTailFilter();
            m_speedSpike();
            m_ufoPicnicFilter();
            m_freakOutFilter();
            // GpsMovement detects stops from position alone; any other TripDefinition goes through
            // the field or ignition path, which throws on types it does not handle.
            if (_settings.TripDefinition == TripDefinitionType.GpsMovement)
            {
                m_gpsMovementFatPoints();
            }
            else
            {
                m_userDefinedFatPoints();
            }

            // The ModTrack is handed out after every filter and fat point step has run, so it
            // holds all modifications and the final FPBuffer.
            modTrack = _modTrack;

            // Builds the returned list from the modified points matched to the input messages.
            return _finalFilter();
        }

        #endregion

        #region private functions

        /// <summary>
        /// Private; instances come only from GetNormalizeTracks, which calls Normalize right after
        /// construction.
        /// </summary>
        private TracksNormalization(TrackNormalizationSettings settings, List<GateMessage> lstGateMessages, OdometerEvaluator odometer, int iOriginalTrackInfoID)
        {
            _settings = settings;
            _lstGateMessages = lstGateMessages;
            _odometer = odometer;
            _modTrack = new ModTrack(iOriginalTrackInfoID);
        }

        /// <summary>
        /// Zero ground speed and heading; given to points that are invalidated for speed or moved
        /// onto a stop position.
        /// </summary>
        Velocity CenterVelocity = new Velocity(0,0);


        /// <summary>
        /// Mark all TP from the same position as invalid
        /// </summary>
        private void m_prefilter()
        {
            GateMessage oldgm = null;
            foreach (GateMessage gm in _lstGateMessages)
            {
                // The odometer is advanced for every message, even one with an empty track point,
                // so its running distance stays in message order.
                _odometer.EvaluateNext(gm);
                TrackPoint tp = gm.TrackPoint;
                // An empty or null track point is stored with distance 0.0 instead of the odometer
                // reading.
                _modTrack.AddOriginalTrackPoint(tp, TrackPoint.IsNullOrEmpty(tp) ? 0.0 : _odometer.Distance);

                // Only neighbouring messages are compared; oldgm moves on even when gm is deleted,
                // so in a run of three equal messages the second and third are deleted.
                if (oldgm != null && oldgm.Equals(gm))
                {
                    _modTrack.AddModification(tp, TPModificationStatus.Deleted);
                }
                oldgm = gm;
            }
        }

        /// <summary>
        /// If speed between i and j greater than _maxGpsSpeed, all points between i-1 and j removed
        /// </summary>
        private void m_scorpionTailFilter()
        {
            // The window uses UfoPicnicFilterLength, and the loop ends once it fills, so only the
            // first valid points of the track are checked.
            TrackPointBuffer buffer = new TrackPointBuffer(_settings.UfoPicnicFilterLength);
            int index = 0;
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                // Invalid points are skipped and do not advance index.
                if (!tp.Valid)
                {
                    continue;
                }
                buffer.Add(tp);
                double speed = buffer.GreatestSpeed(index);
                if (speed > _settings.MaxGpsSpeed)
                {
                    //we have to undo all valid entry since i
                    buffer.GetLast(); // skip last
                    TrackPoint potentialInvalidTrackPoint = null;
                    while (null != (potentialInvalidTrackPoint = buffer.GetFirst()))
                    {
                        // Each earlier point is rewritten with its own position, velocity, time
                        // and ID, changing only Valid to false.
                        _modTrack.AddModification(
                            new TrackPoint(potentialInvalidTrackPoint.Position,
                                potentialInvalidTrackPoint.Velocity,
                                potentialInvalidTrackPoint.UTC,
                                false,
                                potentialInvalidTrackPoint.ID),
                            TPModificationStatus.Modified);
                    }
                    // The filter stops after the first spike; later spikes are left to the other
                    // filters.
                    break;
                }
                if (buffer.IsFull)
                {
                    break;
                }
                index++;
            }
        }
        /// <summary>
        /// If TrackPoint speed is greater than MaxGpsSpeed, mark it as invalid with zero velocity
        /// </summary>
        private void m_speedSpike()
        {
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                // Every point is checked, valid or not; e.g. with MaxGpsSpeed 70 a point at 90
                // keeps its position and time but becomes invalid with zero velocity.
                if (tp.Velocity.GroundSpeed > _settings.MaxGpsSpeed)
                {
                    _modTrack.AddModification(new TrackPoint(
                        tp.Position,
                        CenterVelocity,
                        tp.UTC,
                        false,
                        tp.ID),
                        TPModificationStatus.Modified);
                }
            }
        }
        /// <summary>
        /// Might reduce GPS speed.
        /// </summary>
        private void m_ufoPicnicFilter()
        {
            TrackPointBuffer buffer = new TrackPointBuffer(_settings.UfoPicnicFilterLength);
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                buffer.Add(tp);
                // Windows of 3 up to all buffered points are tried, and the first size that
                // matches is rewritten.
                for (int i = 3; i <= buffer.Count; i++)
                {
                    double distratio = buffer.DistanceRatio(i);
                    double greatestspeed = buffer.GreatestSpeed(i);
                    // A match needs both little net displacement (a low distance ratio) and a
                    // speed above MaxGpsSpeed.
                    if (distratio < _settings.UfoPicnicDistanceRatio && greatestspeed > _settings.MaxGpsSpeed)
                    {
                        _insideFreakout(buffer, i);
                        break;
                    }
                }
                // Dropping the oldest point when full makes the window slide by one point per
                // track point.
                if (buffer.IsFull)
                {
                    buffer.GetFirst();
                }
            }
        }

        private void _insideFreakout(TrackPointBuffer tpBuffer, int iFreakoutPointCount)
        {
            // Older points are discarded so the buffer holds exactly the iFreakoutPointCount
            // points of the matched window.
            while (tpBuffer.Count > iFreakoutPointCount)
            {
                tpBuffer.GetFirst();
            }
            TrackPoint first = tpBuffer.Peek(0);
            TrackPoint last = tpBuffer.Peek(iFreakoutPointCount - 1);
            double distance = first.Position.Distance(last.Position);
            double direction = first.Position.Bearing(last.Position);
            TimeSpan span = last.UTC - first.UTC;
            // Mean speed from first to last point; 0 when both share a time stamp or time runs
            // backwards, which keeps the division away from zero seconds.
            double velocity = span.TotalSeconds > 0 ? distance / span.TotalSeconds : 0;
            Velocity vel = new Velocity(velocity, direction);

            ModifiedTrackPoint current = null;
            while (tpBuffer.Count > 0)
            {
                TrackPoint tpi = tpBuffer.GetFirst();
                // The first and the last point keep their own position and velocity and are only
                // tagged Freak; Count is 0 right after GetFirst takes the last one.
                if (null == current || tpBuffer.Count == 0)
                {
                    current = new ModifiedTrackPoint(tpi, TPModificationStatus.Freak);
                }
                else
                {
                    // Inner points are placed one step of distance / iFreakoutPointCount along the
                    // bearing from the previous output; e.g. 4 points spanning 300 m get steps of
                    // 75 m, so the inner ones land at 75 and 150 m, and the last point keeps its
                    // own place at 300 m.
                    current = new ModifiedTrackPoint(new TrackPoint(
                        current.Position.Move(distance / iFreakoutPointCount, direction), vel, tpi.UTC, tpi.Valid, tpi.ID), TPModificationStatus.Freak);
                }
                _modTrack.AddModification(current);

            }
            // The rewritten last point goes back into the emptied buffer, so the next window
            // starts from it.
            tpBuffer.Add(current);
        }

        /// <summary>
        /// Remove all track points withing a smallish radius.
        /// </summary>
        private void m_freakOutFilter()
        {
            TrackPointBuffer buffer = new TrackPointBuffer(_settings.FreakOutFilterLength);
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                buffer.Add(tp);
                for (int i = 3; i <= buffer.Count; i++)
                {
                    double distratio = buffer.DistanceRatio(i);
                    double headingChange = buffer.HeadingChange(i, _settings.GpsAccuracy);
                    double gd = buffer.GreatestDistance(i);
                    double distanceRatio = _settings.DistanceRatioThreshold;
                    // For spreads under 500 the ratio threshold is loosened by half; e.g. 0.4
                    // becomes 0.6.
                    if (gd < 500.0)
                    {
                        distanceRatio *= 1.5;
                    }
                    // A match needs low net displacement, a heading change of at least
                    // HeadingChangeThreshold, and a spread of at least MaxRadiusThreshold.
                    if (distratio <= distanceRatio &&
                        headingChange >= _settings.HeadingChangeThreshold &&
                        gd >= _settings.MaxRadiusThreshold)
                    {
                        _insideFreakout(buffer, i);
                        break;
                    }
                }
                if (buffer.IsFull)
                {
                    buffer.GetFirst();
                }
            }
        }
        /// <summary>
        /// Copy modified ModTrack to a copy list so original place is not changed.
        /// </summary>
        /// <returns></returns>
        private List<GateMessage> _finalFilter()
        {
            // Points and messages are walked together in order; a message that is null, has no
            // track point or carries a different ID is passed over and left out of the output.
            List<GateMessage> lstTemp = new List<GateMessage>();
            int gmsgIndex = 0;
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                // If no later message matches a point's ID, gmsgIndex reaches the end and the
                // remaining points produce no messages.
                while (gmsgIndex < _lstGateMessages.Count)
                {
                    GateMessage gmsg = _lstGateMessages[gmsgIndex];
                    if (gmsg != null && gmsg.TrackPoint != null && gmsg.TrackPoint.ID == tp.ID)
                    {
                        // Records are copied into a new array, and server time, user, device and
                        // track info are taken from the matched message; position, velocity, time
                        // and validity come from the modified point.
                        lstTemp.Add(
                            new GateMessage(
                                new TrackPoint(tp.Position, tp.Velocity, tp.UTC, tp.Valid, tp.ID),
                                gmsg.Records.ToArray(),
                                gmsg.ServerTimeStamp,
                                gmsg.UserID,
                                gmsg.DeviceID,
                                gmsg.TrackInfoID));

                        gmsgIndex++;
                        break;
                    }
                    else
                    {
                        gmsgIndex++;
                    }

                }
            }
            return lstTemp;
        }

        private void m_gpsMovementFatPoints()
        {
            // Candidate stops from point pairs come first, then stops from noisy windows, and then
            // the merge step combines them and moves the points.
            _stayPointFilter();
            _whiteNoiseFatPoint();
            _mergeFatPoints();
        }

        private void m_userDefinedFatPoints()
        {
            // Fat points from the message field come first; the cleaning step then moves points
            // inside long enough stops.
            _createUserDefinedFatPoints();

            _CleanTPinFatPoints();
        }

        /// <summary>
        /// Detect stay points by 
        /// searching for the time interval between 2 valid points where they are close in space.
        /// </summary>
        private void _stayPointFilter()
        {
            TrackPointBuffer tpb = new TrackPointBuffer(2);
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                // The oldest point is dropped before the add, so the buffer holds the two newest
                // points.
                if (tpb.Count >= 2)
                    tpb.GetFirst();
                tpb.Add(tp);
                // Pass 0 compares the two newest points; pass 1 runs only when Motion is set and
                // compares the newest point with PeekInvalidPeer(0).
                for (int j = 0; j < 2; j++)
                {
                    TrackPoint tp1 = null;
                    TrackPoint tp2 = null;
                    if (j == 0)
                    {
                        if (tpb.Count >= 2)
                        {
                            tp1 = tpb.Peek(0);
                            tp2 = tpb.Peek(1);
                        }
                    }
                    else if (_settings.Motion)
                    {
                        if (tpb.Count >= 1)
                        {
                            tp1 = tpb.Peek(0);
                            tp2 = tpb.PeekInvalidPeer(0);
                        }
                    }
                    if (tp1 != null && tp2 != null)
                    {
                        TimeSpan time = tp2.UTC - tp1.UTC;
                        double dSec = time.TotalSeconds;
                        // E.g. two points 300 s apart and 40 m apart give 40 / 300 ≈ 0.13; a fat
                        // point is added if 300 ≥ StayPointMinTime, 40 ≤ StayPointMaxDistance and
                        // 0.13 ≤ StayPointMaxSpeed.
                        if (dSec >= _settings.StayPointMinTime)
                        {
                            Position p1 = tp1.Position;
                            Position p2 = tp2.Position;
                            double distance = p1.Distance(p2);
                            if (distance <= _settings.StayPointMaxDistance)
                            {
                                double speed = distance / time.TotalSeconds;
                                if (speed <= _settings.StayPointMaxSpeed)
                                {
                                    // The stop sits at the first point's position, spans both time
                                    // stamps and counts 2 points.
                                    FatPoint fpnew = new FatPoint(
                                        p1, tp1.UTC, tp2.UTC,
                                        0, 2, 0, _modTrack.OriginalTrackInfoID, tp1.ID, tp2.ID);
                                    _modTrack.FPBuffer.Add(fpnew);
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Detect stay points by measuring the diameter of a collection of points whithin a time interval.
        /// </summary>
        private void _whiteNoiseFatPoint()
        {
            // The extra 256 slots let a running stop collect points beyond the window before they
            // are flushed.
            TrackPointBuffer tpb = new TrackPointBuffer(_settings.FatFilterLength + 256);
            FatPoint fatStart = null;
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                tpb.Add(tp);
                if (tpb.Count >= _settings.FatFilterLength)
                {
                    double dist = tpb.GreatestDistance(_settings.FatFilterLength);
                    double heading = tpb.HeadingChange(_settings.FatFilterLength, _settings.GpsAccuracy);
                    // The radius grows with the heading change; e.g. MaxRadiusThreshold 50,
                    // HeadingChangeThreshold 90 and heading 135 give 50 + 50 * (45 * 4 / 90) =
                    // 150, and a heading equal to the threshold gives 50.
                    double radiusThreshold = _settings.MaxRadiusThreshold + _settings.MaxRadiusThreshold * ((heading - _settings.HeadingChangeThreshold) * 4 / _settings.HeadingChangeThreshold);
                    if (dist <= radiusThreshold &&
                        heading >= _settings.HeadingChangeThreshold)
                    {
                        if (fatStart == null)
                        {
                            // A stop opens at the oldest buffered point, with end ID 0 until it is
                            // closed.
                            TrackPoint tpi = tpb.Peek(0);
                            fatStart = new FatPoint(
                                tpi.Position, tpi.UTC, tpi.UTC, 0,
                                0, 0, _modTrack.OriginalTrackInfoID, tpi.ID, 0);
                        }
                        else
                        {
                            // While a stop continues and the buffer is full, all but the newest
                            // FatFilterLength points are moved onto their average and removed.
                            if (tpb.IsFull)
                            {
                                _modWhiteNoiseTrackPoints(_settings.FatFilterLength, tpb);
                            }
                        }
                    }
                    else
                    {
                        if (fatStart == null)
                        {
                            // With no stop open, dropping the oldest point slides the window
                            // forward.
                            tpb.GetFirst();
                        }
                        else
                        {
                            // The newest point broke the pattern, so it is kept out of the closed
                            // stop (iKeepLength 1) and stays buffered.
                            _closeWhiteNoiseFatPoint(1, fatStart, tpb);
                            fatStart = null;
                        }
                    }
                }
            }
            // A stop still open at the end of the track is closed with all buffered points
            // (iKeepLength 0).
            if (fatStart != null)
            {
                _closeWhiteNoiseFatPoint(0, fatStart, tpb);
            }
        }

        private void _closeWhiteNoiseFatPoint(int iKeepLength, FatPoint fatStart, TrackPointBuffer tpBuffer)
        {
            if (fatStart != null)
            {
                // The end is the last point still inside the stop: with 6 buffered points and
                // iKeepLength 1 that is index 4, and the average covers indexes 0 to 4.
                TrackPoint tpEnd = tpBuffer.Peek(tpBuffer.Count - 1 - iKeepLength);
                Position position = tpBuffer.AveragePosition(0, tpBuffer.Count - iKeepLength);
                // The count covers only points still buffered; points flushed earlier by
                // _modWhiteNoiseTrackPoints are not in this average or count.
                FatPoint fat = new FatPoint(position, fatStart.StartTime, tpEnd.UTC, 0,
                    tpBuffer.Count - iKeepLength, 0, fatStart.TrackInfoID, fatStart.StartTrackDataID, tpEnd.ID);
                _modTrack.FPBuffer.Add(fat);

                _modWhiteNoiseTrackPoints(iKeepLength, tpBuffer);
            }
        }

        private void _modWhiteNoiseTrackPoints(int iKeepLength, TrackPointBuffer tpBuffer)
        {
            // The average is taken before any removal, so every moved point gets the same
            // position; e.g. 5 points with iKeepLength 1 move the oldest 4.
            Position position = tpBuffer.AveragePosition(0, tpBuffer.Count - iKeepLength);
            while (tpBuffer.Count > iKeepLength)
            {
                TrackPoint tp = tpBuffer.GetFirst();
                // Only position and velocity change; time, validity and ID stay.
                TrackPoint tpNew = new TrackPoint(position, CenterVelocity, tp.UTC, tp.Valid, tp.ID);
                _modTrack.AddModification(tpNew, TPModificationStatus.Modified);
            }
        }

        /// <summary>
        /// Splice fat points together if time elapsed is less than 1 minute.
        /// </summary>
        private void _mergeFatPoints()
        {
            // The first pass pairs each fat point with the distance of valid points travelled
            // since the previous one; it relies on FPBuffer holding fat points in time order.
            int iFatPointIndex = 0;
            FatPoint fatCurrent = null;
            FatPointBuffer fpBuffer = new FatPointBuffer();
            double distance = 0.0;
            Position prev = null;
            bool hit = false;

            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                if (prev != null && tp.Valid)
                {
                    distance += tp.Position.Distance(prev);
                }
                if (tp.Valid)
                {
                    prev = tp.Position;
                }
                bool passedFatPoint;
                // The loop lets one track point step past several fat points whose end time it has
                // already reached.
                do
                {
                    if (null == fatCurrent || tp.UTC >= fatCurrent.EndTime)
                    {
                        if (_modTrack.FPBuffer.FatPoints.Count <= iFatPointIndex)
                        {
                            break;
                        }
                        fatCurrent = _modTrack.FPBuffer.FatPoints[iFatPointIndex++];
                        hit = false;
                    }
                    if (!hit && tp.UTC >= fatCurrent.StartTime)
                    {
                        // The distance travelled before this fat point starts is stored with it,
                        // then restarted from zero.
                        fpBuffer.Add(fatCurrent, distance);
                        distance = 0;
                        hit = true;
                    }
                    passedFatPoint = hit && tp.UTC >= fatCurrent.EndTime;
                }
                while (passedFatPoint);
                // Once the last fat point has been reached, the remaining track points are not
                // needed.
                if (hit && _modTrack.FPBuffer.FatPoints.Count <= iFatPointIndex)
                {
                    break;
                }
            }
            FatPointBuffer newBuffer = new FatPointBuffer();
            FatPoint fpNew;
            // GetMerged is called until it returns null, and its results replace FPBuffer, so the
            // second pass works on the merged stops.
            while (null != (fpNew = fpBuffer.GetMerged(60, _settings.FatPointMinTrip)))
            {
                newBuffer.Add(fpNew);
            }
            _modTrack.FPBuffer = newBuffer;


            //modify TP

            fatCurrent = null;
            iFatPointIndex = 0;
            Velocity velocity = new Velocity(0.0, 0.0);
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                // A point exactly at EndTime still belongs to the current fat point here, unlike
                // the >= test in the first pass.
                if (null == fatCurrent || tp.UTC > fatCurrent.EndTime)
                {
                    if (_modTrack.FPBuffer.FatPoints.Count <= iFatPointIndex)
                    {
                        break;
                    }
                    fatCurrent = _modTrack.FPBuffer.FatPoints[iFatPointIndex++];
                }
                if (tp.UTC >= fatCurrent.StartTime && tp.UTC <= fatCurrent.EndTime)
                {
                    // Points inside a merged stop are moved onto its position with zero velocity,
                    // keeping their own time, validity and ID.
                    _modTrack.AddModification(new TrackPoint(fatCurrent.Position, velocity, tp.UTC, tp.Valid, tp.ID), TPModificationStatus.Modified);
                }
            }
        }

        private FieldScriptEvaluator FieldScriptEvaluator
        {
            get
            {
                // Created once per instance with its own engine, since UseSharedEngine is set to
                // false.
                if (null == m_fieldScriptEvaluator)
                {
                    m_fieldScriptEvaluator = new FieldScriptEvaluator();
                    m_fieldScriptEvaluator.UseSharedEngine(false);
                }
                return m_fieldScriptEvaluator;
            }
        }

        private void _createUserDefinedFatPoints()
        {
            List<ModifiedTrackPoint> originalTrackPoints = new List<ModifiedTrackPoint>(_modTrack.GetTrack());
            GateMessageRecord previousBoolMessageField = null;
            // Sized to the number of points, so a stop that spans the whole track still fits.
            AlwaysValidTrackPointBuffer bufferTrackPoints = new AlwaysValidTrackPointBuffer(originalTrackPoints.Count);

            GateMessageReader gmr = new GateMessageReader();
            // The original messages of the track are loaded for the full time range and passed
            // through EmulateMessageRecords with an empty dictionary.
            IEnumerable<GateMessage> originalMessages =
                GateMessageReader.EmulateMessageRecords(
                    gmr.GetGateMessageByTrackInfo(
                        _modTrack.OriginalTrackInfoID, DateTime.MinValue, DateTime.MaxValue, false),
                        new System.Collections.Generic.Dictionary<int, GateMessageRecord>());
            List<GateMessage> lstOriginalMessages = new List<GateMessage>(originalMessages);
            #region TripDefinitionType.OutMessageField / TripDefinitionType.GenericField
            foreach (ModifiedTrackPoint tpdMod in originalTrackPoints)
            {
                // Each point is matched by linear search on track point ID; with no match msgData
                // stays null and the point has no field record.
                GateMessage msgData = lstOriginalMessages.Find(new Predicate<GateMessage>(a => { return a.TrackPoint.ID == tpdMod.ID; }));
                switch (_settings.TripDefinition)
                {
                    case TripDefinitionType.Script:
                        if (null != msgData)
                        {
                            if (_settings.Scripts.Count > 0)
                            {
                                // The scripts run on the matched message; the field is then read
                                // from the message they return.
                                msgData = FieldScriptEvaluator.Run(msgData, _settings.Scripts);
                            }
                            else
                            {
                                // The exception is raised only when a message matched and no
                                // scripts are configured.
                                throw new NotFoundException(string.Format("Script with OutMessageField ID {0} was not found", _settings.MessageField.ID));
                            }
                        }
                        break;
                    case TripDefinitionType.Variable:
                        break;
                    // Any other trip definition throws here on the first point.
                    default:
                        throw new NotSupportedException(string.Format("Trip type {0} is not supported", _settings.TripDefinition.ToString()));
                }
                GateMessageRecord boolMessageField = null;
                if (msgData != null)
                {
                    List<GateMessageRecord> listOutMessageField = new List<GateMessageRecord>(msgData.Records);
                    // The state comes from the record whose field ID equals MessageField.ID.
                    boolMessageField = listOutMessageField.Find(new Predicate<GateMessageRecord>(a => { return a.Field.ID == _settings.MessageField.ID; }));
                    // For a Variable trip (e.g. ignition), a point with no record that comes before
                    // any known state is treated as off.
                    if (null == previousBoolMessageField && null == boolMessageField && _settings.TripDefinition == TripDefinitionType.Variable)
                    {
                        boolMessageField = GateMessageRecord.NewRecord(_settings.MessageField, false);
                    }
                }

                if (null != boolMessageField)
                {
                    // A true state ends any open stop; with ExtendedIdle the first true point is
                    // counted into it. E.g. false, false, no record, true gives a stop of 3
                    // points, or 4 with ExtendedIdle.
                    if ((Boolean)boolMessageField.RecordData.Data)
                    {
                        if (0 != bufferTrackPoints.Count)
                        {
                            if (_settings.ExtendedIdle)
                            {
                                bufferTrackPoints.Add(tpdMod);
                            }
                            FatPoint fp = _createFatPointFromBuffer(msgData.TrackInfoID, bufferTrackPoints);
                            _modTrack.FPBuffer.Add(fp);
                            bufferTrackPoints.Reset();
                        }
                    }
                    else
                    {
                        bufferTrackPoints.Add(tpdMod);
                    }
                    previousBoolMessageField = boolMessageField;
                }
                else
                {
                    // A point with no record takes the last known state, and is added to the stop
                    // only when that state was false.
                    if (null != previousBoolMessageField)
                    {
                        if (!(Boolean)(previousBoolMessageField.RecordData.Data))
                        {
                            bufferTrackPoints.Add(tpdMod);
                        }
                    }
                }
            }
            #endregion
            // A track that ends in the false state still gets its last stop, stamped with the
            // original track info ID.
            if (0 != bufferTrackPoints.Count)
            {
                FatPoint fp = _createFatPointFromBuffer(_modTrack.OriginalTrackInfoID, bufferTrackPoints); 
                _modTrack.FPBuffer.Add(fp);
            }
        }

        private FatPoint _createFatPointFromBuffer(int iTrackInfoID, AlwaysValidTrackPointBuffer tpb)
        {
            // Callers add only non-empty buffers, so Peek(0) and Peek(Count - 1) exist; the stop
            // spans first to last point and sits at their average.
            Position position = tpb.AveragePosition(0, tpb.Count);

            TrackPoint tpFirst = tpb.Peek(0);
            TrackPoint tpLast = tpb.Peek(tpb.Count - 1);
            FatPoint fpnew = new FatPoint(
                position, tpFirst.UTC, tpLast.UTC, 0,
                tpb.Count, 0, iTrackInfoID, tpFirst.ID, tpLast.ID);
            return fpnew;
        }

        private void _CleanTPinFatPoints()
        {
            FatPoint fatCurrent = null;
            int iFatPointIndex = 0;
            foreach (ModifiedTrackPoint tp in _modTrack.GetTrack())
            {
                // The walk follows FPBuffer in order, so it relies on the fat points being sorted
                // by time.
                if (null == fatCurrent || tp.UTC > fatCurrent.EndTime)
                {
                    if (_modTrack.FPBuffer.FatPoints.Count <= iFatPointIndex)
                    {
                        break;
                    }
                    fatCurrent = _modTrack.FPBuffer.FatPoints[iFatPointIndex++];
                }
                // Only stops lasting at least MinTimeSpan seconds move their points; e.g. with 120
                // a 90 s stop stays in FPBuffer but its points are left where they are.
                if ( tp.UTC >= fatCurrent.StartTime &&
                    tp.UTC <= fatCurrent.EndTime &&
                    (fatCurrent.EndTime - fatCurrent.StartTime).TotalSeconds >= _settings.MinTimeSpan)
                {
                    TrackPoint tpNew = new TrackPoint(fatCurrent.Position, CenterVelocity, tp.UTC, tp.Valid, tp.ID);
                    _modTrack.AddModification(tpNew, TPModificationStatus.Modified);
                }
            }
        }

        #endregion
    }
}
