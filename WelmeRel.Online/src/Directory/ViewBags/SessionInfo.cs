/*
 * Copies a directory session's ID, user name and three timestamps into a serializable view bag for
 * listings; the parameterless constructor leaves every property at its default value.
 */
using System;

using Privitix.Web;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory.ViewBags
{
    /// <summary>
    /// Session summary for session listings.
    /// </summary>
    [Serialize]
    public class SessionInfo : ViewBag
    {
        public SessionInfo()
        {
        }

        /// <summary>
        /// Throws if the session has no user.
        /// </summary>
        public SessionInfo(Privitix.Directory.Session session)
        {
            // Values are copied once here, so the bag does not follow later changes to the
            // session.
            ID = session.ID;
            Username = session.User.Username;
            Timestamp = session.TimeStamp;
            Expires = session.Expires;
            Created = session.Created;
        }

        /// <summary>
        /// Serialized under the lowercase name id rather than the property name.
        /// </summary>
        [Serialize("id")]
        public int ID { get; set; }

        [Serialize]
        public string Username { get; set; }

        [Serialize]
        public DateTime Timestamp { get; set; }

        [Serialize]
        public DateTime Expires { get; set; }

        [Serialize]
        public DateTime Created { get; set; }
    }
}
