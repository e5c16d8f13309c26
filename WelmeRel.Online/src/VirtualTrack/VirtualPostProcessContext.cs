/*
 * Adds a child-to-parent user map to an application rule context. The constructor keeps the
 * caller's dictionary itself rather than a copy, so every context built over one map shares the
 * same table. A parent link set while one message is evaluated is therefore visible to later
 * evaluations.
 */
using System.Collections.Generic;
using WelmeRel.Online.Message;
using WelmeRel.Online.Event;
using Privitix.Localization;
using Privitix.Directory;
using WelmeRel.Online.VirtualTrack.DAO;
using Privitix.Geo;

namespace WelmeRel.Online.VirtualTrack
{
	public class VirtualPostProcessContext: ApplicationRuleContext
	{
        private Dictionary<int, int> m_diVirtualTrackParentChildMap = null;

        public VirtualPostProcessContext(Application app, GateUser gUser, GateUser gUserChild, Dictionary<int, int> virtualTrackMap) : base(app, gUser, null, false, false, gUserChild)
        {
            m_diVirtualTrackParentChildMap = virtualTrackMap;
        }

        /// <summary>
        /// Returns 0 when the child has no entry, because TryGetValue leaves the out value at
        /// default(int). A 0 result therefore means no parent.
        /// </summary>
        public int GetParentUserByChildUser(int iChildUserID)
        {
            int iParentUserID = 0;

            m_diVirtualTrackParentChildMap.TryGetValue(iChildUserID, out iParentUserID);

            return iParentUserID;
        }

        /// <summary>
        /// The indexer overwrites any earlier parent, so a child maps to at most one parent at a
        /// time.
        /// </summary>
        public void SetParentChild(int iChildUserID, int iParentUserID)
        {
            m_diVirtualTrackParentChildMap[iChildUserID] = iParentUserID;
        }

        public void ClearParentChildInfo(int iChildUserID)
        {
            m_diVirtualTrackParentChildMap.Remove(iChildUserID);
        }
	}
}
