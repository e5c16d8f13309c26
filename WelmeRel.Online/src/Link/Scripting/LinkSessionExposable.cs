/*
 * Script-facing "session" object that gives scripts a user wrapper and a directory wrapper. The
 * constructor passes the caller's record list to the user wrapper and the link item list to the
 * directory wrapper. As a result, records that scripts generate through them build up in the
 * caller's own lists. Records exposes the record list back to code in the same assembly.
 */
namespace WelmeRel.Online.Link.Scripting
{
    using Jint.Native;
    using Privitix.DAO;
    using WelmeRel.Online.Message;
    using WelmeRel.Online.Scripting;
	using System.Collections.Generic;

    [TopEditorObject("session")]
    public class LinkSessionExposable : Exposable
    {
        /// <summary>
        /// This is the same list object the caller supplied. It is not copied.
        /// </summary>
        protected List<LinkRecord> m_listGeneratedRecords;
        protected List<Privitix.Link.LinkItem> m_listGeneratedLinkItems;

        protected LinkUserExposable m_user;
        protected LinkDirectoryExposable m_directory;
		
        public LinkSessionExposable(GateUser user, IGlobal global, WelmeRel.Online.Message.GateMessage gm, List<LinkRecord> listGeneratedRecords, List<Privitix.Link.LinkItem> listGeneratedLinkItems)
        {
            m_listGeneratedRecords = listGeneratedRecords;
            m_listGeneratedLinkItems = listGeneratedLinkItems;

			// Without a user, session.user is null, so scripts must check it before use.
			m_user = user == null ? null : new LinkUserExposable(user, global, gm, m_listGeneratedRecords);
			m_directory = new LinkDirectoryExposable(global, gm, m_listGeneratedLinkItems);
        }

        [EditorDescription("session.user - current user for which the script is executed")]
        public virtual LinkUserExposable user
        {
            get { return m_user; }
        }

        [EditorDescription("session.directory")]
        public virtual LinkDirectoryExposable directory
        {
            get { return m_directory; }
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            // Returns null, and the attribute hides it from the editor.
            return null;
        }

        internal List<LinkRecord> Records
        {
            get
            {
                return this.m_listGeneratedRecords;
            }
        }
    }
}
