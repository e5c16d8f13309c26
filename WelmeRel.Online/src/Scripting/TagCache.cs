using System.Collections.Generic;
using System.Linq;
using Privitix.Directory;

namespace WelmeRel.Online.Scripting
{
    /// <summary>
    /// Caches tags by name, and tag names by user, for the lifetime of this instance. Entries are
    /// never evicted or refreshed.
    /// </summary>
    public class TagCache
    {
        protected Dictionary<string, UserTag> m_dicTagNameTag = new Dictionary<string, UserTag>();
        protected Dictionary<int, string[]> m_dicUserIDTagNames = new Dictionary<int, string[]>();

        /// <summary>
        /// Application that the tags should have, if 0 we dont care
        /// </summary>
        private int m_iApplicationID = 0;

        /// <summary>
        /// Set this before the first lookup. Entries cached earlier were loaded with the previous
        /// application id and are kept.
        /// </summary>
        internal TagCache WithAppID(int iApplicationID) {
            m_iApplicationID = iApplicationID;
            return this;
        }

        /// <summary>
        /// Load the first tag with the corresponding name
        /// </summary>
        /// <param name="strTagName"></param>
        /// <returns>the first tag, or null</returns>
        internal UserTag GetTagByName( string strTagName )
        {
            UserTag tag = null;
            // A name that is not found is not cached, so every later lookup for that name queries
            // the database again.
            if (!m_dicTagNameTag.TryGetValue(strTagName, out tag))
            {
                UserTagWriter utr = new UserTagWriter();
                utr.LoadByName( strTagName, m_iApplicationID );
                // An ID of 0 or below is treated as "not found", and the method then returns null.
                if ( utr.ID > 0 )
                {
                    tag = utr.ToTag();
                    m_dicTagNameTag.Add( strTagName, tag );
                }
            }
            return tag;
        }

        /// <summary>
        /// This does a database lookup first time it is called.
        /// </summary>
        /// <param name="iUserID"></param>
        /// <returns>cached value</returns>
        internal List<UserTag> GetTagsByUser( int iUserID )
        {
            List<UserTag> lst = new List<UserTag>();
            string[] arrTagNames = null;
            if ( m_dicUserIDTagNames.TryGetValue( iUserID, out arrTagNames) )
            {
                foreach ( string strTagName in arrTagNames )
                {
                    // This can add null if a cached name no longer loads. Cached names normally
                    // hit the name dictionary, which is filled at the same time.
                    lst.Add( GetTagByName( strTagName ) );
                }
            }
            else
            {
                UserTagReader utr = new UserTagReader();
                lst.AddRange( utr.GetByUserAndApplication( iUserID, m_iApplicationID ) );
                // Caches only the names. Later calls rebuild the list through GetTagByName, so
                // both dictionaries must stay in step.
                m_dicUserIDTagNames.Add( iUserID, lst.ConvertAll<string>( ut => ut.Name ).ToArray());
                // If the name is already cached, the tag object found earlier is kept.
                lst.ForEach( ut => { if ( !m_dicTagNameTag.ContainsKey( ut.Name ) ) { m_dicTagNameTag.Add( ut.Name, ut ); } } );
            }
            return lst;
        }
    }
}
