using System;
using System.Collections.Generic;

namespace Privitix.Directory.Security
{
    /// <summary>
    /// Provides convenience methods for returning a list of business objects with privilege associated with an associated session.
    /// </summary>
    /// <typeparam name="T">Specifies the type of the business object with privilege.</typeparam>
    public class AuthorizedReader<T> where T : IBORepresentation {

        /// <summary>
        /// Processes an enumerable and checks privileges on each object sent to it.
        /// </summary>
        /// <param name="en">The enumerable list containing <c>T</c> business objects to check.</param>
        /// <param name="session">The session object that will be used to check privileges for each of the business object.</param>
        /// <param name="strPrivilegeName">The privilege name to be checked.</param>
        /// <returns>A list of business objects with the privileges.</returns>
        public IEnumerable<T> Read(IEnumerable<T> en, Session session, string strPrivilegeName)
        {
            // The method is an iterator, so these argument checks run only when enumeration
            // starts, not when Read is called.
            if (session == null)
            {
                throw new ArgumentException("session cannot be null");
            }

            if (strPrivilegeName == null)
            {
                throw new ArgumentException("strPrivilegeName cannot be null");
            }

            foreach (T item in en)
            {
                // Null items are skipped silently rather than passed to the session, and each item
                // costs one privilege check with no caching.
                if (item != null && session.CheckApplicationPrivilege(strPrivilegeName, item.ID))
                {
                    yield return item;
                }
            }
        }
    }
}
