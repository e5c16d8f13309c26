using System;
using Privitix.Directory;
using Jint.Native;


namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Use UserTag to access deatils and assciation with user. information about an UserTag
    /// </summary>
    [EditorDescription("Represents a user tag")]
    public class UserTagExposable : Exposable
    {
        UserTag m_userTag;
        Jint.Native.IGlobal m_global;
        JsArray m_userIDs;
        /// <summary>
        /// A null user tag is accepted here, but every property then throws on access.
        /// </summary>
        public UserTagExposable(UserTag userTag, Jint.Native.IGlobal global)
        {
            if (global == null) throw new System.ArgumentNullException("global");
            m_userTag = userTag;
            m_global = global;
        }

        /// <summary>
        /// Gets the ID property of the UserTag.
        /// </summary>
        [EditorDescription("Id of the user tag.")]
        public int id
        {
            get { return m_userTag.ID; }
        }

        /// <summary>
        /// Gets the name of the UserTag.
        /// </summary>
        [EditorDescription("Name of the user tag.")]
        public string name
        {
            get { return m_userTag.Name; }
        }

        /// <summary>
        /// Gets the description of the UserTag
        /// </summary>
        [EditorDescription("Description of the user tag.")]
        public string description
        {
            get { return m_userTag.Description; }
        }

        /// <summary>
        /// Gets the users associated with the user tag.
        /// </summary>
        [EditorDescription("User ids that are member of the tag.")]
        public JsArray userIDs
        {
            get
            {
                // The array is built on first access and reused, so scripts see the members as
                // they were then.
                if (m_userIDs == null)
                {
                    m_userIDs = CreateJsArray(m_userTag.UsersIDs, m_global);
                }
                return m_userIDs;
            }
        }
    }
}
