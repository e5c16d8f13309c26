namespace WelmeRel.Online.Services.Exporter.Rpc
{
    /// <summary>
    /// ExportFacade Rpc/Json implementation.
    /// 
    /// This implementation uses protected member Session.
    /// </summary>
    public class RpcExporterFacade : ExportFacade
    {
        /// <summary>
        /// Keeps the session id given by the RPC handler so the base facade can resolve the calling
        /// session from it.
        /// </summary>
        public RpcExporterFacade(int iSessionID)
        {
            _iSessionID = iSessionID;
        }

        protected override int GetSessionID
        {
            get
            {
                return _iSessionID;
            }
        }

        private readonly int _iSessionID; 
    }
}
