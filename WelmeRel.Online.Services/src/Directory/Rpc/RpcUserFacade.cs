/*
 * Gives UserFacade a session ID that is fixed at construction and returned unchanged by the
 * overridden GetSessionID.
 */
namespace WelmeRel.Online.Services.Directory.Rpc
{ 
    public class RpcUserFacade : UserFacade
    {
        private int m_iSessionID;

        public RpcUserFacade(int iSessionID)
        {
            m_iSessionID = iSessionID;
        }

        protected override int GetSessionID
        {
            get { return m_iSessionID; }
        }
    }
}
