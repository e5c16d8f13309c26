/*
 * Holds one virtual-track status row: the parent track and parent user that a child user and
 * category were linked to, the clean count, and the event evaluator ID stored with the link.
 * Values are set only through the constructor and exposed read-only. The post processor reads them
 * and uses ID to load a writer when it needs to change CleanCount.
 */
namespace WelmeRel.Online.VirtualTrack
{
    public class VirtualTrackStatusBag
    {
        private int m_iID = 0;
        private int m_iParentTrackInfoID = 0;
        private int m_iParentUserID = 0;
        private int m_iChildUserID = 0;
        /// <summary>
        /// Starts as an empty string, but the constructor replaces it with whatever is passed,
        /// including null.
        /// </summary>
        private string m_strTrackCategoryID = "";
        private int m_iCleanCount = 0;
        private int m_iEventExpressionEvaluatorID = 0;

        public VirtualTrackStatusBag(int iID, int iParentTrackInfoID, int iParentUserID, int iChildUserID, string strTrackCategoryID, int iCleanCount, int iEventExpressionEvaluatorID)
        {
            m_iID = iID;
            m_iParentTrackInfoID = iParentTrackInfoID;
            m_iParentUserID = iParentUserID;
            m_iChildUserID = iChildUserID;
            m_strTrackCategoryID = strTrackCategoryID;
            m_iCleanCount = iCleanCount;
            m_iEventExpressionEvaluatorID = iEventExpressionEvaluatorID;
        }

        public int ID
        {
            get { return m_iID; }
        }

        public int ParentTrackInfoID
        {
            get { return m_iParentTrackInfoID; }
        }

        public int ParentUserID
        {
            get { return m_iParentUserID; }
        }

        public int ChildUserID
        {
            get { return m_iChildUserID; }
        }

        public string TrackCategoryID
        {
            get { return m_strTrackCategoryID; }
        }

        public int CleanCount
        {
            get { return m_iCleanCount; }
        }

        public int EventExpressionEvaluatorID
        {
            get { return m_iEventExpressionEvaluatorID; }
        }
    }
}
