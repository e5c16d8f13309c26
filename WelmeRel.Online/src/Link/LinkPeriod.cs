/*
 * Holds one period during which a user was linked to a linkable item within a link namespace,
 * running from Start to End; only End can change after construction. Equality compares all five
 * values, and the hash code joins the namespace, user and link IDs, the linkable type and both
 * times in ticks into one string and hashes that.
 */
using System;
using Privitix.Serialization;
using Privitix.Link;

namespace WelmeRel.Online.Link
{
    [Serialize]
    public struct LinkPeriod
    {
        private GateUser m_user;
        private ILinkable m_item;
        private LinkNamespace m_ns;

        private DateTime m_dtStart;
        private DateTime m_dtEnd;

        public LinkPeriod(GateUser gu, ILinkable item, LinkNamespace ns, DateTime dtStart, DateTime dtEnd)
        {
            m_user = gu;
            m_item = item;
            m_ns = ns;
            m_dtStart = dtStart;
            m_dtEnd = dtEnd;
        }

        [Serialize]
        public LinkNamespace Namespace { get { return m_ns; } }

        [Serialize]
        public GateUser User { get { return m_user; } }

        [Serialize]
        public ILinkable Link { get { return m_item; } }

        [Serialize]
        public DateTime Start { get { return m_dtStart; } }

        [Serialize]
        public DateTime End { get { return m_dtEnd; } set { m_dtEnd = value; } }

        public override bool Equals(object obj)
        {
            LinkPeriod lp = (LinkPeriod)obj;
            // Periods that differ only in End are unequal, so changing End makes a period unequal
            // to its earlier value.
            return Namespace == lp.Namespace && User == lp.User && Link == lp.Link && Start == lp.Start && End == lp.End;
        }

        public override int GetHashCode()
        {
            // The string uses the same five values that Equals compares, separated by "#" so that
            // adjacent numbers cannot run together into the same text.
            return (Namespace.ID.ToString() + "#" + User.ID.ToString() + "#" + Link.ID.ToString() + "#" +
                LinkableTypeManager.GetLinkableType(Link).ToString() + "#" +
                Start.Ticks.ToString() + "#" + End.Ticks.ToString()).GetHashCode();
        }

        public static bool operator ==(LinkPeriod a, LinkPeriod b)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(a, b))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)a == null) || ((object)b == null))
            {
                return false;
            }
            return a.Equals((object)b);
        }

        public static bool operator !=(LinkPeriod a, LinkPeriod b)
        {
            return !(a == b);
        }
    }
}
