/*
 * Gives tag-management controls lazily loaded, sorted lists of the current application's user tags
 * and users. Each list is loaded on first read and cached in a field. Assigning null forces a
 * reload on the next read. GetTagIDByUser scans the cached tags to find the ones containing a
 * given user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privitix.DAO;
using Privitix.Web.UI;
using WelmeRel.Online.Directory;

namespace WelmeRel.WebControls
{
    public abstract class TagManagerBase : UserControlBase
    {
        /// <summary>
        /// Returns the IDs of every tag whose UsersIDs includes the user, in the tag list's name
        /// order, or an empty list when there are none.
        /// </summary>
        protected List<int> GetTagIDByUser(int iUserID)
        {
            List<int> lstIDs = new List<int>();
            foreach (Privitix.Directory.UserTag t in TagSource)
            {
                if (t.UsersIDs.Contains(iUserID))
                    lstIDs.Add(t.ID);
            }

            return lstIDs;
        }

        private List<Privitix.Directory.UserTag> m_listTagSource = null;
        protected List<Privitix.Directory.UserTag> TagSource
        {
            get
            {
                if (m_listTagSource == null)
                {
                    Privitix.Directory.UserTagReader wsTag = new Privitix.Directory.UserTagReader();
                    m_listTagSource = new List<Privitix.Directory.UserTag>(wsTag.GetByApplication(WebContext.Application.ID));
                    // Sorted with string.CompareTo, which is culture-sensitive and case-sensitive,
                    // unlike the user list below.
                    m_listTagSource.Sort((a, b) => a.Name.CompareTo(b.Name));
                }
                return m_listTagSource;
            }
            set
            {
                m_listTagSource = value;
            }
        }
        private List<GateUserBag> m_listUserSource = null;
        protected List<GateUserBag> UserSource
        {
            get
            {
                if (m_listUserSource == null)
                {
                    GateUserReader gur = new GateUserReader();
                    m_listUserSource = new List<GateUserBag>(gur.GetGateUserByApplication(WebContext.Application.ID, true));
                    // Sorted by name using invariant culture and ignoring case.
                    m_listUserSource.Sort((a, b) => String.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase));
                }
                return m_listUserSource;
            }
            set
            {
                m_listUserSource = value;
            }
        }
    }
}
