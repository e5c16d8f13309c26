/*
 * Serializable view that pairs a user tag with its users and exposes the tag's ID, the tag's name
 * and the user list. The constructor sorts the users by name, ignoring case under the invariant
 * culture, so the serialized list comes out in alphabetical order whatever the input order.
 */
using System;
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Serialization;
using WelmeRel.Online.Directory;

namespace WelmeRel.Directory.Service.view
{
    [Serialize]
    public class TagUserView
    {
        public TagUserView(UserTag tag, IEnumerable<GateUserBag> users)
        {
            this.m_tag = tag;
            // The users are copied into a list owned by this view, so sorting never reorders the
            // caller's collection, and later additions to or removals from that collection do not
            // show up here.
            this.m_users = new List<GateUserBag>(users);

            m_users.Sort(delegate(GateUserBag a, GateUserBag b)
            {
                return string.Compare(a.Name, b.Name, StringComparison.InvariantCultureIgnoreCase);
            });
        }

        [Serialize]
        public IEnumerable<GateUserBag> Users
        {
            get
            {
                return m_users;
            }
        }
        [Serialize("tagId")]
        public int TagID
        {
            get {
                return m_tag.ID;
            }
        }

        [Serialize]
        public string TagName
        {
            get
            {
                return m_tag.Name;
            }
        }

        private UserTag m_tag;
        private List<GateUserBag> m_users;
    }
}
