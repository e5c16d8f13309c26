/*
 * Carries the output of one post-processing run as read-only properties: the gate messages, the
 * extracted FatPoints and the track info bag they belong to.
 */
using System.Collections.Generic;
using WelmeRel.Online.Message;
using WelmeRel.Tracks;

namespace WelmeRel.Online.PostProcessing
{
    //-----------------------------
    // Object wrapper for the output of a post processing
    //-----------------------------
    public class PostProcessingResult
    {
        public PostProcessingResult(List<GateMessage> lstGateMessages, List<FatPoint> lstFatPoints, TrackInfoBag trackInfoBag)
        {
            GateMessages = lstGateMessages;
            FatPoints = lstFatPoints;
            TrackInfoBag = trackInfoBag;
        }
        public List<GateMessage> GateMessages { get; }

        public List<FatPoint> FatPoints { get; }

        public TrackInfoBag TrackInfoBag { get; }

        /// <summary>
        /// ID is read from the bag on every access, so the result needs a non-null TrackInfoBag to
        /// report an ID.
        /// </summary>
        public int ID => TrackInfoBag.ID;
    }
}
