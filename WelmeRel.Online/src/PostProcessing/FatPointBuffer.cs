/*
 * Collects FatPoints in StartTime order, each with a distance value kept in a parallel list at the
 * same index, and merges the earliest ones into a single FatPoint. Add places each point with a
 * backward scan, so both lists stay sorted and aligned. GetMerged stores the two thresholds in
 * fields that m_BuildCluster reads. m_FindCluster then tries prefixes of the list from longest to
 * shortest, removes the first prefix that forms one cluster, and averages it into the result.
 */
using System;
using System.Collections.Generic;
using Privitix.Geo;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing
{
    class FatPointBuffer
    {
        /// <summary>
        /// Stores a distance of 0, so this point never fails the trip check in m_BuildCluster
        /// unless the trip threshold is negative.
        /// </summary>
        public void Add(FatPoint fp)
        {
            Add(fp, 0);
        }

        public void Add(FatPoint fp, double dblDistanceTo)
        {
            // The default of 0 puts the point at the front when the list is empty or when every
            // stored node starts later.
            int iIndex = 0;

            if (m_listFatPoints.Count != 0)
            {
                // Find where to insert the node
                for (int i = m_listFatPoints.Count; i > 0; i--) 
                {
                    FatPoint node = m_listFatPoints[i - 1];

                    // Match found
                    if (node.StartTime <= fp.StartTime)
                    {
                        // Use index after the match
                        iIndex = i;

                        break;
                    }
                }
            }

            // Insert
            m_listFatPoints.Insert(iIndex, fp);
            // Inserting at the same index in both lists keeps each distance paired with its
            // FatPoint.
            m_listDistance.Insert(iIndex, dblDistanceTo);
        }

        // nodes
        public IList<FatPoint> FatPoints
        {
            get
            {
                return m_listFatPoints;
            }
        }


        // merged
        public FatPoint GetMerged(double dblDistanceThreshold, double dblFatPointMinTrip)
        {
            // m_BuildCluster reads these fields, so they must be set before m_FindCluster runs.
            m_dblDistanceThreshold = dblDistanceThreshold;
            m_dblFatPointMinTrip = dblFatPointMinTrip;

            // Returns null only when the buffer is empty; otherwise at least the earliest point is
            // merged and removed.
            return m_FindCluster(); ;
        }

        // FatPoint cluster
        private FatPoint m_FindCluster()
        {
            int iClusterSize = 0;

            // Go in reverse order
            for (int i = m_listFatPoints.Count; i > 0; i-- )
            {
                // Start building cluster with the last added fatpoint
                if (!m_BuildCluster(i))
                {
                    continue;
                }

                iClusterSize = i;
                break;
            }

            FatPoint fpMerged = null;

            if (iClusterSize > 0)
            {
                // Cluster found

                // Calculate times, positions and stats
                double dblMergedLon = 0;
                double dblMergedLat = 0;
                double dblMergedAlt = 0;

                DateTime dtStart = DateTime.MaxValue;
                DateTime dtEnd = DateTime.MinValue;

                Int64 iTDIDStart = Int64.MaxValue;
                Int64 iTDIDEnd = Int64.MinValue;

                FatPoint fp = null;
              
                int iTrackInfoID = 0;
                int iBuildDots = 0;

                // Consumes exactly iClusterSize points from the front, the same prefix
                // m_BuildCluster tested; the nodes that remain stay sorted and aligned with their
                // distances.
                for (int i = 0; i < iClusterSize; i++)
                {
                    // [0] is the earliest
                    fp = m_listFatPoints[0];

                    // Overwritten on each pass, so the merged point takes the TrackInfoID of the
                    // last point in the prefix.
                    iTrackInfoID = fp.TrackInfoID;

                    // Delete is as it is read since 
                    // nodes are not deleted inside a transaction.
                    m_listFatPoints.RemoveAt(0);
                    m_listDistance.RemoveAt(0);

                    // Plain arithmetic mean of the coordinates, e.g. longitudes 4.0 and 6.0 give
                    // 5.0.
                    dblMergedLon += fp.Position.Longitude;
                    dblMergedLat += fp.Position.Latitude;
                    dblMergedAlt += fp.Position.Altitude;

                    // Start is the earliest StartTime and End the latest EndTime across the
                    // cluster, even if the members' intervals have gaps between them.
                    dtStart = (dtStart > fp.StartTime) ? fp.StartTime : dtStart;
                    dtEnd = (dtEnd < fp.EndTime) ? fp.EndTime : dtEnd;

                    iTDIDStart = (iTDIDStart > fp.StartTrackDataID) ? fp.StartTrackDataID : iTDIDStart;
                    iTDIDEnd = (iTDIDEnd < fp.EndTrackDataID) ? fp.EndTrackDataID : iTDIDEnd;

                    iBuildDots += fp.BuildDots;
                }
                // Build the merged fatpoint position
                Position pos = new Position(
                    dblMergedLon / iClusterSize,
                    dblMergedLat / iClusterSize,
                    dblMergedAlt / iClusterSize);

                fpMerged = new FatPoint(pos, dtStart, dtEnd, 0, iBuildDots, 0, iTrackInfoID, iTDIDStart, iTDIDEnd);
            }

            return fpMerged;
        }

        // FatPoint cluster
        private bool m_BuildCluster(int iClusterSize)
        {
            // Durations of points 1..n-1 are summed; the first point's own duration is not
            // counted.
            double dblTimeDiff = 0;

            // Sum the durations
            for (int i = 1; i < iClusterSize; i++)
            {
                FatPoint fp = m_listFatPoints[i];

                dblTimeDiff += (fp.EndTime - fp.StartTime).TotalSeconds;
            }

            // 6 hours cap
            if (dblTimeDiff > 6 * 60 * 60)
            {
                dblTimeDiff = 6 * 60 * 60;
            }

            // Let thresholds grow over time
            double dblDistThreshold = m_dblDistanceThreshold + (m_dblDistanceThreshold * dblTimeDiff / (6 * 60 * 60)) * 2;
            double dblTripThreshold = m_dblFatPointMinTrip + (m_dblFatPointMinTrip * dblTimeDiff / (6 * 60 * 60)) * 2;

            for (int i = 1; i < iClusterSize; i++)
            {
                // Any point after the first whose stored distance exceeds the grown trip threshold
                // rejects the whole prefix; the first point's distance is never checked.
                if (m_listDistance[i] > dblTripThreshold)
                {
                    return false;
                }
            }

            // New cluster
            List<object> listCluster = new List<object>();
            // The earliest point seeds the cluster, and the rest of the prefix become candidates.
            listCluster.Add(m_listFatPoints[0]);

            List<object> listCandidates = new List<object> ();

            for (int i = 1; i < iClusterSize; i++)
            {
                listCandidates.Add(m_listFatPoints[i]);
            }


            // Continue while there are ungrouped candidates left
            while (listCandidates.Count > 0)
            {
                bool bCandidateFound = false;

                // Find a cluster for this fatpoint
                for (int i = 0; i < listCandidates.Count && !bCandidateFound; i++)
                {
                    // Keep fatpoint values
                    FatPoint fpCandidate = listCandidates[i] as FatPoint;

                    // Try match all fatpoints in existing cluster
         
                    for (int j = 0; j < listCluster.Count; j++)
                    {
                        FatPoint fpInCluster = listCluster[j] as FatPoint;

                        double dblDist = fpInCluster.Position.Distance(fpCandidate.Position);

                        // A candidate joins if it is closer than the distance threshold to any
                        // member, or if its time interval overlaps a member's interval, with
                        // touching endpoints counting as overlap.
                        if (dblDist < dblDistThreshold || (fpInCluster.StartTime <= fpCandidate.EndTime && fpInCluster.EndTime >= fpCandidate.StartTime))
                        {
                            listCluster.Add(fpCandidate);

                            // After the removal, the break and the outer loop's !bCandidateFound
                            // test restart the scan from the first candidate. This makes growth
                            // transitive, so a point can join through a member added later.
                            listCandidates.RemoveAt(i);

                            bCandidateFound = true;

                            break;
                        }
                    }

                }

                // A full pass with no join means no remaining candidate can join, because the
                // cluster did not change.
                if (!bCandidateFound)
                {
                    break;
                }
            }

            // True only when every point in the prefix was chained into one cluster.
            return listCandidates.Count == 0;
        }

        /// <summary>
        /// Parallel lists: index i in m_listDistance belongs to index i in m_listFatPoints, and
        /// every insert and removal touches both.
        /// </summary>
        private List<FatPoint> m_listFatPoints = new List<FatPoint>();
        private List<double> m_listDistance = new List<double>();

        private double m_dblDistanceThreshold = 0;
        private double m_dblFatPointMinTrip = 0;
    }
}
