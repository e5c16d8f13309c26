/*
 * Script view of a user tag: id, name, description, a membership test and a lazily built array of
 * member user IDs. With the parameterless constructor the tag is null, so name and description
 * return empty strings and isInTag returns false. id and userIDs read the tag directly, so they
 * need a tag. userIDs is built once with the global and then cached.
 */
using Privitix.Directory;
using Jint.Native;

namespace WelmeRel.Online.Scripting
{
	[EditorDescription("Instance Properties:\r\n  name: string\r\n  description: string\r\nInstance Methods:\r\n  isInTag(user): bool")]
    public class TagExposable : Exposable
    {
		#region Member declarations
        private UserTag m_tag = null;
        private IGlobal m_global;
        /// <summary>
        /// Stays null until userIDs is first read.
        /// </summary>
        private JsArray m_userIDs;
        #endregion
        
		#region Constructors
		public TagExposable(UserTag tag, IGlobal global)
        {
            m_tag = tag;
			m_global = global;
        }

		/// <summary>
		/// Also leaves the global null, which userIDs would need.
		/// </summary>
		public TagExposable()
        {
            m_tag = null;
        }
		#endregion
		
		#region Properties
		/// <summary>
		/// Gets the id of the user tag
		/// </summary>
		[EditorDescription("Id of the user tag.")]
        public int id
        {
            get
            {
                return m_tag.ID;
            }
        }

		/// <summary>
		/// Gets the name of the user tag
		/// </summary>
		[EditorDescription("Name of the user tag.")]
		public string name
        {
            get
            {
                if(m_tag != null)
                {
                    return m_tag.Name;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

		/// <summary>
		/// Gets the description of the user tag
		/// </summary>
		[EditorDescription("Description of the user tag.")]
		public string description
        {
            get
            {
                if(m_tag != null)
                {
                    return m_tag.Description;
                }
                else
                {
                    return string.Empty;
                }
            }
        }
		#endregion
		
		#region Public members
		/// <summary>
		/// Checks whether the specified user is a member of this tag.
		/// </summary>
		[EditorDescription("Checks whether the specified user is a member of this tag.")]
        public bool isInTag(UserExposable user)
        {
            if(m_tag != null)
            {
                // Membership is checked by the wrapper's user id, not by comparing objects.
                return m_tag.IsInTag(user.id);
            }
            else
            {
                return false;
            }
        }

		
		[EditorDescription("User ids that are member of the tag.")]
		public JsArray userIDs
		{
			get
			{
				
				if (m_userIDs == null)
				{
					// Built on first read and then reused, so later changes to the tag's members
					// are not reflected in this instance.
					m_userIDs = CreateJsArray(m_tag.UsersIDs, m_global);
				}

				return m_userIDs;
			}
		}
		#endregion
    }
}
