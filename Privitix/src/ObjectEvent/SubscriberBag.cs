/*
 * Holds one persisted subscriber: its subscriber ID, plus the type and assembly names Signal uses
 * to load and create it. Equality is by value.
 */
namespace Privitix.ObjectEvent
{
    public class SubscriberBag
    {
        public SubscriberBag(int iSubID, string strTypeName, string strAssemblyName)
        {
            m_iID = iSubID;
            m_strTypeName = strTypeName;
            m_strAssemblyName = strAssemblyName;
        }

        public int ID
        {
            get { return m_iID; }
        }

        public string AssemblyName
        {
            get { return m_strAssemblyName; }
        }

        public string TypeName
        {
            get { return m_strTypeName; }
        }

        public override bool Equals(object obj)
        {
            SubscriberBag other = obj as SubscriberBag;

            if(other == null) return false;

            // All three fields must match. GetSubscribers relies on this, through m_IsEqual, to
            // tell whether a cached list still matches a fresh read.
            return ID == other.ID && AssemblyName == other.AssemblyName && TypeName == other.TypeName;
        }

        public override int GetHashCode()
        {
            // Folds the same three fields as Equals: start at 13, then hash*7 plus each part.
            int hash = 13;
            hash = hash * 7 + ID.GetHashCode();
            hash = hash * 7 + AssemblyName.GetHashCode();
            hash = hash * 7 + TypeName.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            // Gives "TypeName:ID", which is the form that appears in Signal's log messages.
            return string.Format("{0}:{1}", m_strTypeName, m_iID);
        }

        private int m_iID;
        private string m_strTypeName;
        private string m_strAssemblyName;
    }
}
