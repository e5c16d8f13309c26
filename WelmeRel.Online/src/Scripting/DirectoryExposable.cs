/*
 * Gives scripts lookups into the directory of one application: tags by name and users by IMEI.
 * Both lookups read the stores for the application id given at construction. A hit is wrapped in a
 * new exposable carrying the same global, and a miss returns null. The object itself produces no
 * JSON.
 */
using System;
using System.Collections.Generic;
using Jint.Native;
using Privitix.Geo;
using Privitix.Directory;
using Privitix.Functional.Linq;

namespace WelmeRel.Online.Scripting
{
    public class DirectoryExposable : Exposable
    {
        protected IGlobal m_global;
        protected int m_iApplicationID;

        public DirectoryExposable(int iApplicationID, IGlobal global)
        {
            this.m_global = global;
            this.m_iApplicationID = iApplicationID;
        }

        /// <summary>
        /// Gets the first tag object with the specified name if it exists; otherwise null.
        /// </summary>
        /// <returns>TagExposable or null if tag with the given name does not exist.</returns>
        [EditorDescription("Gets the first tag object with the specified name if it exists; otherwise null.", "<b>session.directory.getTag(name)</b>\r\n\r\nGets the first tag object with the specified name if it exists; otherwise null.\r\n", typeof(TagExposable))]
        public TagExposable getTag(string strTagName)
        {
            // Copies the application's tags into a list so that Find can be used. The first tag
            // whose name matches ignoring case wins, e.g. a tag named "Drivers" is found by
            // getTag("drivers").
            List<Privitix.Directory.UserTag> lst = new List<Privitix.Directory.UserTag>(UserTagStore.GetInstance().Get(m_iApplicationID));
            Privitix.Directory.UserTag tag = lst.Find(delegate(Privitix.Directory.UserTag x) { return (string.Compare(x.Name, strTagName, true) == 0); });

            if (tag != null)
            {
                return new TagExposable(tag, m_global);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the user object with the specified IMEI number if it exists; otherwise null.
        /// </summary>
        [EditorDescription("Gets the user object with the specified IMEI number if it exists; otherwise null.", "<b>session.directory.getUserByIMEI(imei)</b>\r\n\r\nGets the user object with the specified IMEI number if it exists; otherwise null.\r\n", typeof(UserExposable))]
        public UserExposable getUserByIMEI(string strIMEI)
        {
            // User lookup only runs when the application is the service; otherwise, and for a null
            // or empty IMEI, the result is null.
            if (GateApplication.IsService)
            {
                if (!string.IsNullOrEmpty(strIMEI))
                {
                    var lst = WelmeRel.Online.Directory.Net.UserDataStore.GetInstance().GetByApplication(this.m_iApplicationID);

                    // A user counts only when the device that Find returns for an exactly equal
                    // IMEI has an ID above zero.
                    var filtered = lst.Where(u => u.Devices.Find(x => x.IMEI == strIMEI).ID > 0);

                    // When several users match, the first in store order is returned.
                    if (filtered.Count() > 0)
                        return new UserExposable(filtered.First(), this.m_iApplicationID, m_global);
                }
            }

            return null;
        }

        [HiddenFromEditor]
        public override string toJSON()
        {
            return null; // Not exposed as json
        }        
    }
}
