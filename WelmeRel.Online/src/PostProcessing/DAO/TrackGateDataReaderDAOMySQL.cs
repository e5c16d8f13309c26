namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Summary description for TrackGateDataReaderDAOMySQL.
    /// </summary>
    public class TrackGateDataReaderDAOMySQL : TrackGateDataReaderDAOSQL
    {
        /// <summary>
        /// DAO for TrackGateDataReader on MySQL.
        /// </summary>
        public TrackGateDataReaderDAOMySQL()
            : base()
        {
        }
    }
}
