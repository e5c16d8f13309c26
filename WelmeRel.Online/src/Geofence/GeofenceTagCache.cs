using System;
using System.Collections.Generic;

using Privitix.Collections;

using WelmeRel.Online.Directory;

namespace WelmeRel.Online.Geofence
{
    /// <summary>
    /// Provides a cache for GeofenceTags.
    /// 
    /// Prevents duplicate GeofenceTags from being created and creates them as needed.
    /// </summary>
    public class GeofenceTagCache
    {
        #region GetTagByAppAndName
        //Gets a single tag with the specified name in the specified application.
        //If the tag doesn't exist the tag is created and updated.
        internal GeofenceTag GetTagByAppAndName(int iApplicationID, String strTagName)
        {
            // Lookup by application and exact name. A miss queries the database and caches the
            // first match only. When nothing is found, null is returned and nothing is cached.
            GeofenceTag gftTag = null;
            
            //Update database if we can't find the tag in m_dicAppTagNameTag, 
            //to get all the tags from the database.
            if(!m_dicAppTagNameTag.TryGetValue(new Pair<int, String>(iApplicationID, strTagName), out gftTag))
            {
                GeofenceTagReader gftrReader = new GeofenceTagReader();
                foreach (GeofenceTag tg in gftrReader.GetByApplicationAndName(iApplicationID, strTagName))
                {
                    // The key uses the name from the database. If that differs from strTagName
                    // (for example in case), later lookups still miss the cache, and the tag
                    // already cached under the database name is returned.
                    Pair<int, string> pKey = new Pair<int, string>(iApplicationID, tg.Name);
                    if (!m_dicAppTagNameTag.TryGetValue(pKey, out gftTag))
                    {
                        m_dicAppTagNameTag.Add(pKey, tg);
                        gftTag = tg;
                    }
                    //Break to prevent programming errors like trying to add same tag twice to the dictionary.
                    break;
                }
            }
            return gftTag;
        }
        #endregion GetTagByAppAndName
        #region Cache
        /// <summary>
        /// Maps tag names in applications to their tag objects. 
        /// Prevents multiple tag objects with the same tag name being created.
        /// </summary>
        protected System.Collections.Generic.Dictionary<Pair<int, string>, GeofenceTag> m_dicAppTagNameTag = new System.Collections.Generic.Dictionary<Pair<int, string>, GeofenceTag>();

        /// <summary>
        /// Maps Geofence ID to Geofence Tag names.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, string[]> m_dicGeofenceIDTagNames = new System.Collections.Generic.Dictionary<int, string[]>();
        #endregion Cache
    }
}
