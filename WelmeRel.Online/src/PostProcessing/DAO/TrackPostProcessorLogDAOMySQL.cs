/*
 * Log writer that only passes the post processor id to the SQL base class.
 */
using Privitix.DAO;

namespace WelmeRel.Online.PostProcessing.DAO
{
    class TrackPostProcessorLogDAOMySQL : TrackPostProcessorLogDAOSQL
    {
        public TrackPostProcessorLogDAOMySQL(int iPostProcId)
            : base(iPostProcId)
        {
        }
    }
}
