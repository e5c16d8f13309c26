/*
 * Gives scripts lookups of users and generic link items by string ID, wrapping each found object
 * with the current message. It also lets a script create a new link item when none exists; such
 * items go into a list shared with the caller rather than being saved here.
 */
using System;
using System.Collections.Generic;

using Jint.Native;

using WelmeRel.Online.Scripting;
using WelmeRel.Online.Message;
using Privitix.Link;
using Privitix.Directory;
using Jint.Runtime;

namespace WelmeRel.Online.Link.Scripting
{
    public class LinkDirectoryExposable : Exposable
    {
		protected GateMessage m_message;
		protected IGlobal m_global;
		protected List<LinkItem> m_listGeneratedLinkItems;

        public LinkDirectoryExposable(IGlobal global, GateMessage gm, List<LinkItem> listGeneratedLinkItems) 
        {
			m_message = gm;
            m_global = global;
			m_listGeneratedLinkItems = listGeneratedLinkItems;
        }

        [EditorDescription(@"Gets user as an linkable item by identifying string. Null if not found.")]
        public LinkItemExposable getLinkableUser(string strID)
        {
            return m_getLinkable(strID, new GateUser());
        }

        [EditorDescription(@"Gets a generic linkable item by identifying string. Null if not found.")]
        public LinkItemExposable getLinkItem(string strID)
        {
            // Only the empty string is rejected here; null reaches the lookup, which returns null
            // for it.
            if (strID == "") throw new ScriptingException("strID cannot be empty.");

            return m_getLinkable(strID, new Privitix.Link.LinkItem());
        }

        [EditorDescription(@"Gets a generic linkable item by identifying string. If not found, creates and returns a link item with the specified string id and name.")]
        public LinkItemExposable getLinkItem(string strID, string strName)
        {
            if(strID=="") throw new ScriptingException("strID cannot be empty.");
            if (strName == "") throw new ScriptingException("strName cannot be empty.");

            LinkItemExposable lie = this.getLinkItem(strID);
            if(lie == null)
            {
                // Items created earlier through this list are reused, so asking twice for the same
                // unknown ID yields one new item, not two.
                Privitix.Link.LinkItem li = m_listGeneratedLinkItems.Find(x => x.StringID == strID);
                if (li != null) return new LinkItemExposable(li, m_message);
                li = new Privitix.Link.LinkItem();
                li.ApplicationID = Session.CurrentSession.ApplicationID;
                li.FriendlyName = strName;
                li.StringID = strID;
                m_listGeneratedLinkItems.Add(li);

                lie = new LinkItemExposable(li, m_message);
            }

            return lie;
        }

        protected LinkItemExposable m_getLinkable(string strID, ILinkable linkable)
        {
            LinkItemExposable lie = null;
            // Null or empty IDs skip the lookup and return null.
            if (!string.IsNullOrEmpty(strID))
            {
                try
                {
                    // Loading fills the passed object. An ID of 0 or less afterwards means nothing
                    // matched, and any exception during loading is swallowed, so both cases return
                    // null.
                    linkable.LoadByStringID(strID);

                    // Only return it if it actually exists
                    if (linkable.ID > 0)
                        lie = new LinkItemExposable(linkable, m_message);
                }
                catch (Exception)
                {
                }
            }

            return lie;
        }

		[HiddenFromEditor]
		public override string toJSON()
		{
			return null;
		}
    }
}
