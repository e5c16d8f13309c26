using System;
using System.Collections.Generic;

using NLog;

using Privitix.Geo;
using Privitix.Functional.Linq;
using Privitix.Message;

using WelmeRel.Tracks;
using WelmeRel.Online.Message;
using WelmeRel.Online.Accumulator;
using WelmeRel.Online.Directory;
using WelmeRel.Online.VirtualTrack;

namespace WelmeRel.Online.PostProcessing
{
    public class FatFreakReader : TrackGateDataReader, ITrackDataReader
    {
        #region private fields

        /// <summary>
        /// Cache of post-processing results keyed by track info id. Every query that runs the
        /// processor merges its output here. Later lookups for messages, fat points and track info
        /// read from this cache before they fall back to the base reader or to the database
        /// readers.
        /// </summary>
        private readonly Dictionary<int, PostProcessingResult> _processingResults;
        /// <summary>
        /// Fat point processor taken from the factory and registered with the base class. Each
        /// public query sets its parameters first and then calls Process, so whatever parameters
        /// were set last decide what Process computes and what gets merged into the cache.
        /// </summary>
        private readonly FatFreakPostProcessor m_fatPointProcessor = null;
        /// <summary>
        /// Normalization settings kept between calls. m_getGateMessages reloads them only when the
        /// requested vehicle id differs from the user id the settings were loaded for.
        /// </summary>
        private TrackNormalizationSettings _settings;

        #endregion

        #region construct

        /// <summary>
        /// If the factory yields no fat point processor, the constructor throws, so a built
        /// instance always has a registered processor. The cache is created only after registration
        /// succeeds.
        /// </summary>
        public FatFreakReader() : base()
        {
            m_fatPointProcessor = (FatFreakPostProcessor)GatePostProcessorFactory.GetFactory().GetPostProcessor(typeof(FatFreakPostProcessor));

            if (m_fatPointProcessor != null)
            {
                // Registration gives the processor to the base reader, which is what lets Process
                // run it.
                RegisterPostProcessor(m_fatPointProcessor);
            }
            else
            {
                throw new CallaVexException(
                    string.Format("Could not initiate FatFrekPostProcessor in TrackGateDataReader = {0}", this));
            }
            _processingResults = new Dictionary<int, PostProcessingResult>();
        }

        #endregion

        #region overrides
              
        /// <summary>
        /// Fetching the user's track infos also runs post-processing for that user and range.
        /// ToList makes that happen at call time. SelectMany is deferred, so each track's points
        /// are read only when the caller enumerates, filtered by the same range and validity flag.
        /// </summary>
        public IEnumerable<TrackPoint> GetTrackDataByOwner(int iUserID, DateTime dtFrom, DateTime dtTo, bool bValid)
        {
            List<TrackInfoBag> listTI = GetTrackInfoByUser(new int[] { iUserID }, dtFrom, dtTo).ToList();
            return listTI.SelectMany(ti => GetTrackDataByTrackInfoId(ti.ID, dtFrom, dtTo, bValid));
        }

        /// <summary>
        /// Get the Gate tracks as trackpoints by track info id
        /// </summary>
        /// <param name="iTrackInfoID"></param>
        /// <param name="utcStart"></param>
        /// <param name="utcStop"></param>
        /// <param name="bValid"></param>
        /// <returns></returns>
        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime utcStart, DateTime utcStop, bool bValid)
        {
            // ToList forces the message query, including its post-processing, to run now; only the
            // projection to track points is deferred.
            return GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid).ToList().Select(p => p.TrackPoint);

        }

        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, bool bValid)
        {
            // MinValue and MaxValue make the time filter accept every message.
            return GetTrackDataByTrackInfoId(iTrackInfoID, DateTime.MinValue, DateTime.MaxValue, bValid);
        }

        /// <summary>
        /// The points from lStartIndex (0 based) up to, not including, lStopIndex, as the MySQL
        /// track data reader counts them.
        /// </summary>
        public IEnumerable<TrackPoint> GetTrackDataByTrackInfoId(int iTrackInfoID, DateTime utcStart, DateTime utcStop, long lStartIndex, long lStopIndex, bool bValid)
        {
            // A negative start index is clamped to 0 and the count is the stop index minus the
            // clamped start. With start 4 and stop 10 this skips 4 messages and takes 6. With
            // start -3 and stop 10 it skips none and takes 10.
            int iSkip = (int)Math.Max(0, lStartIndex);
            return GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid).Skip(iSkip).Take((int)(lStopIndex - iSkip)).ToList().Select(p => p.TrackPoint);
        }

        public IEnumerable<TrackPoint> GetTrackDataByOwner(int iOwnerID, bool bValid)
        {
            return GetTrackDataByOwner(iOwnerID, DateTime.MinValue, DateTime.MaxValue, bValid);
        }

        /// <summary>
        /// GetTrips uses this logger to record odometer evaluation failures without stopping the
        /// trip calculation.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Get the Gate tracks as GateMessages by track info id
        /// </summary>
        /// <param name="iTrackInfoID"></param>
        /// <param name="utcStart"></param>
        /// <param name="utcStop"></param>
        /// <param name="bValid"></param>
        /// <returns></returns>
        public override IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, DateTime utcStart, DateTime utcStop, bool bValid)
        {
            TrackInfo ti = new TrackInfo();
            ti.LoadByID(iTrackInfoID);
            // The vehicle id and the driver id both start as the track's owner. They diverge only
            // for a child track.
            int iVehicleID = ti.OwnerID, iDriverID = ti.OwnerID;
            // A track with a parent reads its messages from the parent track. The id switches to
            // the parent, and the vehicle to the parent's owner, while the driver stays the
            // child's owner. Because the two ids now differ, m_getGateMessages clips the result to
            // the child's time stamps and changes the owner to the driver.
            if (ti.ParentTrackInfoID > 0)
            {
                iTrackInfoID = ti.ParentTrackInfoID;
                iVehicleID = ti.ParentOwnerID;
            }
            this.m_fatPointProcessor.SetParameters(iTrackInfoID);

            // Process runs for the track id set just above. Merging its result lets
            // m_getGateMessages find this track in the cache instead of normalizing it from raw
            // messages.
            this._mergeInCache(this.Process());
            return this.m_getGateMessages(iTrackInfoID, iVehicleID, iDriverID, utcStart, utcStop, bValid, ti);
        }

        /// <summary>
        /// Splits each of the user's tracks into trips. The spans from m_CalcTrackTimeBounds lie
        /// between fat points and are taken from a queue in time order. Accepted points from a
        /// span's start onward are accumulated. The first accepted point at or after the span's end
        /// closes a Trip, which is yielded, and the counters are reset. As an iterator, this method
        /// runs lazily, track by track, while the caller enumerates.
        /// </summary>
        public virtual IEnumerable<Trip> GetTrips(int iUserID, DateTime dtUtcStart, DateTime dtUtcEnd, Predicate<GateMessage> predExclude)
        {
            // Reference time for each trip's time since the last stop. It becomes a track's start
            // when the date changes, and becomes the end of each yielded trip.
            DateTime dtFirstStart = DateTime.MinValue;
            
            GateUser gateUser = new GateUser();
            gateUser.LoadByID(iUserID);

            List<MessageFieldDictionaryScript> listFieldScripts = FieldScriptEvaluator.GetFieldScriptsByUser(iUserID);
            List<MessageFieldDictionaryScript> listLocalFieldScripts = new List<MessageFieldDictionaryScript>();
            // Only with the accumulating odometer type is the user's "OdometerAcc" field script
            // kept. The messages are then run through that script alone before the distance is
            // evaluated.
            if (gateUser.OdometerType == OdometerType.OdometerAcc)
            {
                int iScriptIndex = listFieldScripts.FindIndex(s => s.OutMessageField.Name == "OdometerAcc");
                if (iScriptIndex > -1)
                {
                    listLocalFieldScripts.Add(listFieldScripts[iScriptIndex]);
                }
            }

            AccumulatorReader accumulatorReader = new AccumulatorReader();
            List<Accumulator.Accumulator> accumulators = new List<Accumulator.Accumulator>(accumulatorReader.GetByUserID(iUserID));

            // The distance factor of the user's odometer accumulator scales every step of
            // distance. Without such an accumulator the factor is 1.
            Odometer odometer = accumulators.Find(acc => acc is Odometer) as Odometer;
            double odoFactor = odometer != null ? odometer.DistanceFactor : 1d;

            foreach (var tiBag in GetTrackInfoByUser(new int[] { iUserID }, dtUtcStart, dtUtcEnd).ToList())
            {
                List<FatPoint> listFatPoints = GetFatPointsByTrackInfoAndTimeSpan(tiBag.ID, dtUtcStart, dtUtcEnd).ToList();
                // Sorting by start time is required because m_CalcTrackTimeBounds builds each span
                // from one fat point's end and the next one's start.
                listFatPoints.Sort((fpA, fpB) => fpA.StartTime.CompareTo(fpB.StartTime)); 

                Queue<KeyValuePair<DateTime, DateTime>> queueBounds = m_CalcTrackTimeBounds(listFatPoints, dtUtcStart, dtUtcEnd, tiBag);
                // The queue is empty only when a single fat point covers the whole bounding box.
                // Such a track produces no trip.
                if (queueBounds.Count == 0)
                {
                    continue;
                }

                double dDistance = 0d;
                double dMaxSpeed = 0d;
                long lCount = 0;
                TrackPoint tpLast = null;
                TrackPoint tpFirst = null;
                Position posLast = null;

                // On the first track, the date of MinValue differs from the track's date, so the
                // track start is taken. A later track on the same date keeps the end time of the
                // previous trip. A track on a new date restarts the reference at its own first
                // time.
                dtFirstStart = dtFirstStart.Date != tiBag.BoundingBox.MinTime.Date ? tiBag.BoundingBox.MinTime : dtFirstStart;
                KeyValuePair<DateTime, DateTime> bounds = queueBounds.Dequeue();
                List<GateMessage> listTripMessages = new List<GateMessage>();
                // A new evaluator for each track keeps odometer state from carrying over between
                // tracks. It is also reset after each trip.
                OdometerEvaluator odoEvaluator = OdometerEvaluatorFactory.GetOdometerEvaluator(gateUser.OdometerType);

                // Messages are read for the whole bounding box, valid or not; the span and
                // validity checks happen in the loop below. This call runs post-processing again
                // for the track.
                List<GateMessage> listGM = GetGateMessageByTrackInfo(tiBag.ID, tiBag.BoundingBox.MinTime, tiBag.BoundingBox.MaxTime, false).ToList();
                if (listLocalFieldScripts.Count > 0)
                {
                    // The messages go through the evaluator with only the odometer script, and its
                    // output replaces the list.
                    listGM = new FieldScriptEvaluator().Run(
                        GateMessageReader.EmulateMessageRecords(listGM, new Dictionary<int, GateMessageRecord>()),
                        listLocalFieldScripts).ToList();
                }

                foreach (GateMessage gm in listGM)
                {
                    TrackPoint tp = gm.TrackPoint;
                    double dOdoDistance = 0d;
                    // The evaluator advances on every message, including ones later excluded, so
                    // its running state sees the full sequence. Its distance is used only for
                    // points that are not null or empty. An exception is logged and leaves the
                    // odometer distance at 0 for that message.
                    try
                    {
                        odoEvaluator.EvaluateNext(gm);
                        if (!TrackPoint.IsNullOrEmpty(tp))
                        {
                            dOdoDistance = odoEvaluator.Distance;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_nlog.ErrorException("Error get odometer in distance report value", ex);
                    }

                    // A point counts when it is valid, when the user's trip definition is not
                    // position based, or when the odometer in fat points is trusted. The caller's
                    // predicate must also accept it.
                    bool bInclude = tp != null
                        && (tp.Valid
                            || (gateUser.DeviceMapperWithTripDefinition != null && gateUser.DeviceMapperWithTripDefinition.TripDefinition.Type != TripDefinitionType.GpsMovement)
                            || gateUser.TrustOdometerInFatPoint)
                        && (predExclude == null || predExclude(gm));

                    if (bInclude)
                    {
                        // Points before the current span's start do not join a trip. With a
                        // trusted odometer, their odometer distance is still added to the distance
                        // (see the else branch).
                        if (tp.UTC >= bounds.Key)
                        {
                            lCount++;
                            listTripMessages.Add(gm);

                            // The step starts as the GPS distance from the last valid position.
                            // The odometer distance replaces it when the evaluator uses the
                            // odometer and either the odometer is trusted or the GPS step is not a
                            // zero move after a known position. Example: a known position, a 0 m
                            // GPS step and an untrusted odometer keep the step at 0. The first
                            // point has no position yet, so it takes the odometer distance.
                            double dStepDistance = (!Position.IsNullOrEmpty(posLast) && tp.Valid) ? posLast.Distance(tp.Position) : 0d;
                            if (odoEvaluator.UseOdometer && (!(dStepDistance == 0d && posLast != null) || gateUser.TrustOdometerInFatPoint))
                            {
                                dStepDistance = dOdoDistance;
                            }
                            dDistance += dStepDistance * odoFactor;

                            if (tpFirst == null)
                            {
                                tpFirst = tp;
                            }
                            tpLast = tp;
                            // Only valid points update the last position, so a GPS step spans over
                            // invalid points.
                            if (tp.Valid)
                            {
                                posLast = tp.Position;
                            }

                            double dSpeed = tp.Velocity.GroundSpeed;
                            if (dMaxSpeed < dSpeed)
                            {
                                dMaxSpeed = dSpeed;
                            }

                            // The point that reaches the span's end is the last point of the trip.
                            // After the last span, break ends this track's loop. lCount is already
                            // 0 then, so no trailing trip is yielded.
                            if (tp.UTC >= bounds.Value)
                            {
                                TimeSpan tsSinceLastStop = new TimeSpan(tpFirst.UTC.Ticks - dtFirstStart.Ticks);
                                yield return new Trip(dMaxSpeed, dDistance, tpFirst, tp, tsSinceLastStop, listTripMessages.ToArray());

                                dtFirstStart = tp.UTC;
                                lCount = 0;
                                dDistance = 0d;
                                dMaxSpeed = 0d;
                                tpLast = null;
                                tpFirst = null;
                                odoEvaluator.Reset();
                                listTripMessages.Clear();

                                if (queueBounds.Count == 0)
                                {
                                    break;
                                }
                                bounds = queueBounds.Dequeue();
                            }
                        }
                        else if (odoEvaluator.UseOdometer && gateUser.TrustOdometerInFatPoint)
                        {
                            dDistance += dOdoDistance * odoFactor;
                        }
                    }
                    else if (tp.UTC >= bounds.Value)
                    {
                        if (queueBounds.Count == 0)
                        {
                            break;
                        }
                        bounds = queueBounds.Dequeue();
                    }
                }

                // Messages can run out before a span's end is reached. A trip with accepted points
                // is then still yielded, ending at the last accepted point.
                if (lCount > 0)
                {
                    TimeSpan tsSinceTrackStart = new TimeSpan(tpFirst.UTC.Ticks - dtFirstStart.Ticks);
                    yield return new Trip(dMaxSpeed, dDistance, tpFirst, tpLast, tsSinceTrackStart, listTripMessages.ToArray());
                }
            }
        }

        /// <summary>
        /// For each track, adds one bag per fat point, flagged true with distance 0, and one bag
        /// per trip, flagged false with the trip's distance. GetTrips is called with the user id
        /// and the window clamped to this track's bounding box. It therefore returns trips of every
        /// user track overlapping that window, and all of them are labelled with this track's id
        /// and name.
        /// </summary>
        public virtual IEnumerable<TripInfoBag> GetTripInfoBags(int iUserID, DateTime dtUtcStart, DateTime dtUtcEnd, Predicate<GateMessage> predExclude)
        {
            List<TripInfoBag> tripInfoBags = new List<TripInfoBag>();

            List<TrackInfoBag> trackInfos = new List<TrackInfoBag>(GetTrackInfoByUser(new int[] { iUserID }, dtUtcStart, dtUtcEnd));
            foreach (TrackInfoBag tiBag in trackInfos)
            {
                List<FatPoint> listFatPoints = new List<FatPoint>(GetFatPointsByTrackInfoAndTimeSpan(tiBag.ID, dtUtcStart, dtUtcEnd));
                DateTime tiStart = dtUtcStart > tiBag.BoundingBox.MinTime ? dtUtcStart : tiBag.BoundingBox.MinTime;
                DateTime tiEnd = dtUtcEnd < tiBag.BoundingBox.MaxTime ? dtUtcEnd : tiBag.BoundingBox.MaxTime;
         
                List<Trip> listTrips = new List<Trip>(GetTrips(iUserID, tiStart, tiEnd, predExclude));

                foreach (var tiFp in listFatPoints)
                {
                    
                    // Each bag id is the hash code of a new Guid.
                    tripInfoBags.Add(new TripInfoBag(Guid.NewGuid().GetHashCode(), tiBag.OwnerId, tiBag.Name, tiBag.ID, 0, tiFp.StartTime, tiFp.EndTime, true));
                }
                foreach (var item in listTrips)
                {
                    tripInfoBags.Add(new TripInfoBag(Guid.NewGuid().GetHashCode(), tiBag.OwnerId, tiBag.Name, tiBag.ID, item.Distance, item.StartTrackPoint.UTC, item.EndTrackPoint.UTC, false));
                }
            }

            return tripInfoBags;
        }

        /// <summary>
        /// Builds the spans between fat points inside the track's bounding box. It removes fat
        /// points outside the requested window from the caller's list in place. With no fat points
        /// left, the whole box is one span. Example: box 08:00-12:00 with fat points 09:00-09:30
        /// and 10:00-10:15 gives 08:00-09:00, 09:30-10:00 and 10:15-12:00. A single fat point
        /// covering the whole box gives an empty queue.
        /// </summary>
        private static Queue<KeyValuePair<DateTime, DateTime>> m_CalcTrackTimeBounds(List<FatPoint> listFP, DateTime dtUtcStart, DateTime dtUtcEnd, TrackInfoBag tiBag)
        {
            Queue<KeyValuePair<DateTime, DateTime>> Coord = new Queue<KeyValuePair<DateTime, DateTime>>();
            listFP.RemoveAll(fp => fp.EndTime < dtUtcStart || fp.StartTime > dtUtcEnd);
            if (listFP.Count == 0)
            {
                Coord.Enqueue(new KeyValuePair<DateTime, DateTime>(tiBag.BoundingBox.MinTime, tiBag.BoundingBox.MaxTime));
            }
            else
            {
                // A leading span is added only if the first fat point starts after the box start.
                // A trailing span is added only if the last one ends before the box end.
                bool startEqual = listFP[0].StartTime <= tiBag.BoundingBox.MinTime;
                bool endEqual = listFP[listFP.Count - 1].EndTime >= tiBag.BoundingBox.MaxTime;

                if (startEqual && endEqual && listFP.Count == 1)
                {

                }
                else
                {
                    for (int i = 0; i < listFP.Count; i++)
                    {
                        if (i == 0)
                        {
                            if (!startEqual)
                            {
                                Coord.Enqueue(new KeyValuePair<DateTime, DateTime>(tiBag.BoundingBox.MinTime, listFP[i].StartTime));
                            }
                        }
                        else if(i < listFP.Count)
                        {
                            Coord.Enqueue(new KeyValuePair<DateTime, DateTime>(listFP[i - 1].EndTime, listFP[i].StartTime));
                        }
                        // Fat points that touch, where one ends exactly when the next starts, are
                        // skipped together so no zero-length span is queued. Example: 09:00-09:30
                        // then 09:30-10:00 act as one stop from 09:00 to 10:00.
                        while (i + 1 < listFP.Count && listFP[i].EndTime == listFP[i + 1].StartTime) { i++; }                       
                    }
                    if (!endEqual)
                    {
                        Coord.Enqueue(new KeyValuePair<DateTime, DateTime>(listFP[listFP.Count - 1].EndTime, tiBag.BoundingBox.MaxTime));
                    }
                }            
            }
            return Coord;
        }

        #region PostProcessing implementation
        /// <summary>
        /// get the track info that is related to in users id
        /// </summary>
        /// <param name="utcFrom"></param>
        /// <param name="utcTo"></param>
        /// <param name="iArrUserId"></param>
        /// <returns></returns>
        public override IEnumerable<TrackInfoBag> GetTrackInfoByUser(IEnumerable<int> iArrUserId, DateTime utcFrom, DateTime utcTo)
        {
            // The ids are materialized once so the processor and the base query see the same
            // sequence. The processing results are merged before the base query runs.
            var userIdsAsList = iArrUserId.ToList();
            this.m_fatPointProcessor.SetParameters(userIdsAsList, utcFrom, utcTo);

            this._mergeInCache(this.Process());

            return base.GetTrackInfoByUser(userIdsAsList, utcFrom, utcTo);
        }

        /// <summary>
        /// gets the track info that is related to in track id
        /// </summary>
        /// <param name="iArrTrackInfoIds"></param>
        /// <returns></returns>
        public override IEnumerable<TrackInfoBag> GetTrackInfoById(IEnumerable<int> iArrTrackInfoIds)
        {
            var trackIds = iArrTrackInfoIds.ToList();

            this.m_fatPointProcessor.SetParameters(trackIds);

            this._mergeInCache(this.Process());

            var retVal = new List<TrackInfoBag>();

            // yield from cache
            foreach (var processedCacheItem in this._processingResults)
            {
                // Ids found in the cache are answered from the cached bags and removed from the
                // working list, so only the rest go to the base reader. Remove takes out one
                // occurrence: for the ids 5 and 5 with 5 cached, one cached bag is returned and
                // the other 5 still goes to the base reader.
                if (trackIds.Remove(processedCacheItem.Key))
                {
                    retVal.Add(processedCacheItem.Value.TrackInfoBag);
                }
            }

            // yield remaining
            if (trackIds.Count > 0)
            {
                retVal.AddRange(base.GetTrackInfoById(trackIds));
            }

            return retVal;
        }

        /// <summary>
        /// Runs processing for the user at that instant, then asks the virtual track reader. For a
        /// parent user, the handler runs processing for the parent and looks up the parent's
        /// message through the base reader. The first collected message is returned. If none was
        /// collected, the base lookup for the user itself is used.
        /// </summary>
        public override GateMessage FindGateMessage(int iUserID, DateTime time)
        {
            GateMessage gateMessage;
            this.m_fatPointProcessor.SetParameters(iUserID, time, time);

            this._mergeInCache(this.Process());

            VirtualTrackInfoGateMessageEventHandler gateMessageEventHandler = 
                new VirtualTrackInfoGateMessageEventHandler((iParentUserID, dtStartTime, dtEndTime) =>
            {
                this.m_fatPointProcessor.SetParameters(iParentUserID, dtStartTime, dtEndTime);

                this._mergeInCache(this.Process());

                return new[] { base.FindGateMessage(iParentUserID, dtStartTime) };
            });

            List<GateMessage> virtualMessages = new List<GateMessage>();
            Online.VirtualTrack.VirtualTrackInfoReader virtualTrackInfoReader = new Online.VirtualTrack.VirtualTrackInfoReader();

            bool res = virtualTrackInfoReader.GetGateMessageByUser(iUserID, time, time, gateMessageEventHandler, virtualMessages);
            gateMessage = virtualMessages.Count > 0 ? virtualMessages[0] : base.FindGateMessage(iUserID, time);
            return gateMessage;
        }
        #endregion

        #region GetGateMessages in time span
        [Obsolete("2017-01-25 by GG: StartIndex, Count and variables filtering is not applied")]
        public override IEnumerable<GateMessage> GetGateMessageByTrackInfo(int iTrackInfoID, long lStartIndex, int iCount,
                                                    DateTime utcStart, DateTime utcStop, bool bValid, IEnumerable<string> arrVariables)
        {
            // The start index, count and variable list are ignored; the result is the plain range
            // query.
            return GetGateMessageByTrackInfo(iTrackInfoID, utcStart, utcStop, bValid);
        }

        [Obsolete("2017-01-26 by GG: StartIndex, count and variable filtering is not applied")]
        public override IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, long lStartIndex, int iCount,
                                                    DateTime utcStart, DateTime utcStop, bool bValid, 
                                                    IEnumerable<string> arrVariables, bool bAscending)
        {
            // The start index, count, variables and sort flag are ignored; the result always comes
            // back in ascending time order.
            return GetGateMessageByUser(iUserID, utcStart, utcStop, bValid);
        }

        public override IEnumerable<GateMessage> GetGateMessageByUser(int iUserID, DateTime utcStart, DateTime utcStop, bool bValid)
        {
            List<GateMessage> _list = new List<GateMessage>();
            List<TrackInfoBag> listTI = new List<TrackInfoBag>(GetTrackInfoByUser(
                new int[] { iUserID }, utcStart, utcStop));
            
            // sort
            listTI.Sort(delegate(TrackInfoBag left, TrackInfoBag right)
            {
                return left.BoundingBox.MinTime.CompareTo(right.BoundingBox.MinTime);
            });

            foreach (TrackInfoBag infoBag in listTI)
            {
                IEnumerable<GateMessage> listGM = GetGateMessageByTrackInfo(infoBag.ID, utcStart, utcStop, bValid);
                _list.AddRange(listGM);
            }
            // sort
            _list.Sort(delegate(GateMessage left, GateMessage right)
            {
                return left.TrackPoint.UTC.CompareTo(right.TrackPoint.UTC);
            });

            IEnumerable<GateMessage> enumGM = _list;
            return enumGM;
        }
        #endregion

        #region GetFatPointsByUser
        /// <summary>
        /// The virtual track reader is tried first. When it returns true, the list it filled,
        /// through m_GetParentFatPoints for parent users, is the result. Otherwise the fat points
        /// come from the database reader.
        /// </summary>
        public IEnumerable<FatPoint> GetFatPointsByUser(int iUserID, DateTime dtFrom, DateTime dtTo)
        {
            this.m_fatPointProcessor.SetParameters(iUserID, dtFrom, dtTo);
            this._mergeInCache(this.Process());

            VirtualTrackInfoFatPointEventHandler fatEvent =
               new VirtualTrackInfoFatPointEventHandler(m_GetParentFatPoints);

            List<FatPoint> resultList = new List<FatPoint>();
            VirtualTrackInfoReader vtReader = new VirtualTrackInfoReader();

            bool res = vtReader.GetFatPointsByUser(iUserID, dtFrom, dtTo, fatEvent, resultList);
            if (res)
            {
                return resultList;
            }
            else
            {
                return m_GetFatPointsByUser(iUserID, dtFrom, dtTo);
            }
        }

        private IEnumerable<FatPoint> m_GetParentFatPoints(int iParentUserID, DateTime dtStartTime, DateTime dtEndTime)
        {
            this.m_fatPointProcessor.SetParameters(iParentUserID, dtStartTime, dtEndTime);
            this._mergeInCache(this.Process());

            // Takes the first cached result owned by the parent, in dictionary order; other cached
            // tracks of the same owner are not used. If the parent owns no cached result, the fat
            // points are read from the database instead.
            PostProcessingResult result = this._processingResults.Values.FirstOrDefault(p => p.TrackInfoBag.OwnerId == iParentUserID);
            if (result == null)
            {
                return m_GetFatPointsByUser(iParentUserID, dtStartTime, dtEndTime);
            }
            return result.FatPoints;
        }

        private IEnumerable<FatPoint> m_GetFatPointsByUser(int iUserID, DateTime dtFrom, DateTime dtTo)
        {
            FatPointReader fatReader = new FatPointReader();
            return fatReader.GetByUserID(iUserID, dtFrom, dtTo);
        }

        /// <summary>
        /// gets the fat points for a specified tracking info id in a span of time
        /// </summary>
        /// <param name="iTrackInfoId"></param>
        /// <param name="dtFrom"></param>
        /// <param name="dtTo"></param>
        /// <returns></returns>
        public IEnumerable<FatPoint> GetFatPointsByTrackInfoAndTimeSpan(int iTrackInfoId, DateTime dtFrom, DateTime dtTo)
        {
            TrackInfo ti = new TrackInfo();
            ti.LoadByID(iTrackInfoId);
            // For a child track, fat points come from the parent track, within a window clipped to
            // the child's own time stamps. Example: a child spanning 10:00-11:00 queried from
            // MinValue to MaxValue yields the parent's fat points starting in 10:00-11:00.
            if(ti.ParentTrackInfoID > 0)
            {
                iTrackInfoId = ti.ParentTrackInfoID;
                dtFrom = dtFrom < ti.MinTimeStamp ? ti.MinTimeStamp : dtFrom;
                dtTo = dtTo > ti.MaxTimeStamp ? ti.MaxTimeStamp : dtTo;
            }

            this.m_fatPointProcessor.SetParameters(iTrackInfoId);

            this._mergeInCache(this.Process());
            
            if (this._processingResults.ContainsKey(iTrackInfoId))
            {
                // The cached path filters on start time only. A fat point starting exactly at
                // dtFrom is left out, and one starting exactly at dtTo is kept.
                return this._processingResults[iTrackInfoId].FatPoints.FindAll(p => p.StartTime > dtFrom && p.StartTime <= dtTo);
            }

            var fatPointReader = new FatPointReader();
            return fatPointReader.LoadByTrackInfoAndTimeSpan(iTrackInfoId, dtFrom, dtTo);
        }
        #endregion

        /// <summary>
        /// Merge the cache with minding the references
        /// </summary>
        /// <param name="other"></param>
        private void _mergeInCache(Dictionary<int, PostProcessingResult> other)
        {
            if (other != null)
            {
                foreach (var dicPair in other)
                {
                    // A later result replaces an earlier entry with the same track id. Nothing
                    // here removes entries, so the cache grows for the lifetime of the reader.
                    this._processingResults[dicPair.Key] = dicPair.Value;
                }
            }
        }


        /// <summary>
        /// A cached track yields messages filtered by range and validity, each passed through
        /// m_copy, so the cached instances are not handed out. Otherwise the whole track is
        /// normalized with the vehicle's settings and a GPS distance odometer, then filtered by
        /// validity here and by time at the end.
        /// </summary>
        private IEnumerable<GateMessage> m_getGateMessages(
                        int iTrackInfoID, int iVehicleID, int iDriverID,
                        DateTime utcStart, DateTime utcStop, bool bValid, TrackInfo ti)
        {
            List<GateMessage> listGM;

            if (_processingResults.ContainsKey(iTrackInfoID))
            {
                listGM = _processingResults[iTrackInfoID].GateMessages
                    .Where(p =>
                        (p.TrackPoint.UTC >= utcStart && p.TrackPoint.UTC <= utcStop)
                        && (!bValid || (bValid && p.TrackPoint.Valid)))
                    .Select(m_copy).ToList();
            }
            else
            {
                if (_settings.UserID != iVehicleID)
                {
                    _settings = TrackNormalizationSettings.GetSettings(iVehicleID);
                }

                listGM = TracksNormalization.GetNormalizeTracks(_settings,
                    base.GetGateMessageByTrackInfo(iTrackInfoID, DateTime.MinValue, DateTime.MaxValue, false).ToList(), 
                    new GpsDistanceOdometerEvaluator(),
                    iTrackInfoID).
                    Where(p => !bValid || (bValid && p.TrackPoint.Valid)).ToList();
            }

            // When the driver differs from the vehicle, the window is clipped to the child track's
            // time stamps. The first emulated message at or after the start replaces the entry at
            // its index. From there, messages are copied with the driver as owner, and copying
            // stops after the first one at or after the stop, which is included. Example: messages
            // at 10:00, 10:05, 10:10 and 10:15 with window 10:03-10:10 give 10:05 and 10:10.
            if (iVehicleID != iDriverID)
            {
                int n = 0;
                utcStart = utcStart < ti.MinTimeStamp ? ti.MinTimeStamp : utcStart;
                utcStop = utcStop > ti.MaxTimeStamp ? ti.MaxTimeStamp : utcStop;
                foreach (GateMessage gm in GateMessageReader.EmulateMessageRecords(listGM, null))
                {
                    if (gm.TrackPoint.UTC >= utcStart)
                    {
                        listGM[n] = gm;
                        break;
                    }
                    n++;
                }
                List<GateMessage> newList = new List<GateMessage>();
                for (; n < listGM.Count; n++)
                {
                    GateMessage gm = listGM[n];
                    newList.Add(gm.ChangeOwner(iDriverID, gm.UserID));
                    if (gm.TrackPoint.UTC >= utcStop)
                    {
                        break;
                    }
                }
                return newList;
            }

            // The time filter here is deferred, so it runs when the caller enumerates.
            return listGM.Where(p =>
                    p.TrackPoint.UTC >= utcStart && p.TrackPoint.UTC <= utcStop);
        }

        /// <summary>
        /// Builds a new message that shares the track point, copies the records into a new array,
        /// and carries over the falsify flag and the parent user id.
        /// </summary>
        private static GateMessage m_copy(GateMessage gm)
        {
            GateMessage retGM;

            retGM = new GateMessage(
                gm.TrackPoint,
                gm.Records.ToArray(),
                gm.ServerTimeStamp,
                gm.UserID,
                gm.UserID,
                gm.TrackInfoID);
            retGM.Falsify = gm.Falsify;
            (retGM).SetParentUserID(gm.ParentUserID);
            return retGM;
        }

        #endregion
    }
}
