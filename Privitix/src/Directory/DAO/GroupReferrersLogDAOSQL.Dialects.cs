/*
 * Declares the serializable value that carries one referrer's URL, hit count and last hit time,
 * along with the two dialect subclasses of the referrer hit log, which add nothing of their own
 * beyond GetItemType.
 */
using System;
using Privitix.DAO;
using Privitix.Directory.DAO;
using Privitix.Threading;

namespace Privitix.Directory.DAO
{
    [Privitix.Serialization.Serialize]
    public struct ReferrerLogInfo
    {
        [Privitix.Serialization.Serialize]
        public string ReffererUri;
        [Privitix.Serialization.Serialize]
        public long Hits;
        [Privitix.Serialization.Serialize]
        public DateTime LastHit;

        /// <summary>
        /// uriRef must not be null, since ToString is called on it; the URI is kept in its string
        /// form.
        /// </summary>
        public ReferrerLogInfo(Uri uriRef, long lHits, DateTime timeStamp)
        {
            ReffererUri = uriRef.ToString();
            Hits = lHits;
            LastHit = timeStamp;
        }
    }
    public class GroupReferrersLogDAOMySQL : GroupReferrersLogDAOSQL
    {
        public GroupReferrersLogDAOMySQL()
        {
        }

        protected override Type GetItemType()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
    }

    public class GroupReferrersLogDAOMSSQL : GroupReferrersLogDAOSQL
    {
        public GroupReferrersLogDAOMSSQL()
        {
        }

        protected override Type GetItemType()
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }
    }
}
