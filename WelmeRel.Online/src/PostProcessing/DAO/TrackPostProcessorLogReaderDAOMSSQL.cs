/*
 * Log reader that adds nothing to the base TrackPostProcessorLogReaderDAO queries.
 */
using Privitix.DAO;
using WelmeRel.Tracks;
using Privitix.Geo;

namespace WelmeRel.Online.PostProcessing.DAO
{
    public class TrackPostProcessorLogReaderDAOMSSQL : TrackPostProcessorLogReaderDAO
    {
        public TrackPostProcessorLogReaderDAOMSSQL()
            : base()
        {
        }
    }
}
