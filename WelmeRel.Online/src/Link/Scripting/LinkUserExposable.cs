/*
 * Exposes the current user to scripts, with a read-only username and name plus methods that queue
 * link changes. Each link or unlink builds a LinkRecord and appends it to the shared list supplied
 * by the session. The record has ID 0 and carries: the namespace found by name in
 * LinkNamespaceCache for the current session's application, this user's ID, the target, the
 * message's track-point UTC time, and the action. The one-argument unlink records no item, using
 * ID 0 and LinkableType.Null.
 */
namespace WelmeRel.Online.Link.Scripting
{
	using System;
    using Jint.Native;
    using Privitix.DAO;
    using WelmeRel.Online.Message;
    using WelmeRel.Online.Scripting;
	using System.Collections.Generic;
    using Privitix.Link;

    [EditorDescription("Instance Properties:\r\n" +
"username: string\r\n" +
"name: string\r\n" +
"Instance Methods:\r\n" +
"getTags(): Array of Tag objects (user's tags)\r\n" +
"link(strNamespace, item): Link the specified item to this user, within the specified namespace.\r\n" +
"unlink(strNamespace, item): Unlink the specified item from this user, within the specified namespace.\r\n" +
"unlink(strNamespace): Unlink all items from this user within the specified namespace."
	)]
    public class LinkUserExposable : Exposable
    {
        protected IGlobal m_global;
		private WelmeRel.Online.Message.GateMessage m_message;
        /// <summary>
        /// Shared with the session and its creator. Records appended here are read back from that
        /// list.
        /// </summary>
        private List<LinkRecord> m_listGeneratedRecords;
        protected GateUser m_user;

		public LinkUserExposable(GateUser user, IGlobal global, WelmeRel.Online.Message.GateMessage gm, List<LinkRecord> listGeneratedRecords)
        {
            m_listGeneratedRecords = listGeneratedRecords;
            m_message = gm;
            m_user = user;
            m_global = global;
        }

        [CustomEditorInputElement(EditorInputElement.Extern)]
        [EditorDescription("session.user.username")]
        public virtual string username
        {
            get
            {
                return m_user.Username;
            }
        }

        [CustomEditorInputElement(EditorInputElement.None)]
        [EditorDescription("session.user.name")]
        public string name
        {
            get
            {
				return m_user.Name;
            }
        }

		[EditorDescription("Link the specified item to this user, within the specified namespace.")]
		public void link(string strNamespace, LinkItemExposable item)
		{
            // The namespace is resolved from the current session's ApplicationID rather than from
            // the wrapped user. The timestamp comes from the message's track point, not the clock.
            this.m_listGeneratedRecords.Add(new LinkRecord(
				0,
				LinkNamespaceCache.GetCache().GetByAppAndName(Privitix.Directory.Session.CurrentSession.ApplicationID, strNamespace),
				m_user.ID,
				item.WrappedItem,
				m_message.TrackPoint.UTC, 
				LinkAction.Link));
			// When the linked item is itself a GateUser, its ServerUtcTimeStamp is set to now and
			// saved immediately, while the link record itself is only queued.
			GateUser user = item.WrappedItem as GateUser;
			if (user != null)
			{
				user.ServerUtcTimeStamp = DateTime.UtcNow;
				user.Update();
			}
		}

		[EditorDescription("Unlink the specified item from this user, within the specified namespace.")]
		public void unlink(string strNamespace, LinkItemExposable item)
		{
			// Same as link, but with LinkAction.Unlink and with no change to the target item.
			LinkRecord r = new LinkRecord(
				0,
				LinkNamespaceCache.GetCache().GetByAppAndName(Privitix.Directory.Session.CurrentSession.ApplicationID, strNamespace),
				m_user.ID,
				item.WrappedItem,
				m_message.TrackPoint.UTC, 
				LinkAction.Unlink);
            this.m_listGeneratedRecords.Add(r);
		}

		[EditorDescription("Unlink all linked items from this user within the specified namespace.")]
		public void unlink(string strNamespace)
		{
            // This overload records item ID 0 with LinkableType.Null in place of a specific item.
            LinkRecord r = new LinkRecord(
				0,
				LinkNamespaceCache.GetCache().GetByAppAndName(Privitix.Directory.Session.CurrentSession.ApplicationID, strNamespace),
				m_user.ID,
				0,
				LinkableType.Null,
				m_message.TrackPoint.UTC, 
				LinkAction.Unlink);
            this.m_listGeneratedRecords.Add(r);
		}

        [HiddenFromEditor]
        public override string toJSON()
        {
            // Returns null, and the attribute hides it from the editor.
            return null;
        }
    }
}
