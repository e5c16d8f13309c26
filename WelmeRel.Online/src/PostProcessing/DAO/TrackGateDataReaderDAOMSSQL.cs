namespace WelmeRel.Online.PostProcessing.DAO
{
    /// <summary>
    /// Summary description for TrackGateDataReaderDAOMSSQL.
    /// </summary>
    public class TrackGateDataReaderDAOMSSQL : TrackGateDataReaderDAOSQL
    {
        /// <summary>
        /// DAO for TrackGateDataReader on MSSQL.
        /// </summary>
        public TrackGateDataReaderDAOMSSQL() : base() {}
    }
}
